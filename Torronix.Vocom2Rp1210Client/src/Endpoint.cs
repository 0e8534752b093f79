using System;

namespace Torronix.Vocom2Rp1210Client
{
   /// <summary>
   /// Represents an endpoint using a ip address and port
   /// </summary>
   public class Endpoint
   {
      /// <summary>
      /// Gets or sets the ip.
      /// </summary>
      /// <value>The ip.</value>
      public string Ip {get;set;}
      /// <summary>
      /// Gets or sets the ip port.
      /// </summary>
      /// <value>The port.</value>
      public int Port {get;set;}

      /// <summary>
      /// Leaves Ip null, so Equals and GetHashCode throw until Ip is set.
      /// </summary>
      public Endpoint() {}

      /// <summary>
      /// Initializes a new instance of the <see cref="Endpoint"/> class.
      /// </summary>
      /// <param name="ip">The ip addres.</param>
      /// <param name="port">The port.</param>
      public Endpoint(string ip, int port)
      {
         this.Ip = ip;
         this.Port = port;
      }

      /// <summary>
      /// Returns a string that represents the current object.
      /// </summary>
      /// <returns>
      /// A string that represents the current object.
      /// </returns>
      public override string ToString()
      {
         return string.Format("[Ip={0}, Port={1}]", Ip, Port);
      }

      /// <summary>
      /// Determines whether the specified <see cref="object"/> is equal to this instance.
      /// </summary>
      /// <param name="obj">The <see cref="object"/> to compare with this instance.</param>
      /// <returns>
      /// <c>true</c> if the specified <see cref="object"/> is equal to this instance; otherwise, <c>false</c>.
      /// </returns>
      public override bool Equals(object obj)
      {
         Endpoint e = obj as Endpoint;

         // The Ip comparison is ordinal and case-sensitive, so textually different forms of the
         // same address are not equal.
         return e != null && this.Ip.Equals(e.Ip) && this.Port == e.Port;
      }

      /// <summary>
      /// Returns a hash code for this instance.
      /// </summary>
      /// <returns>
      /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
      /// </returns>
      public override int GetHashCode()
      {
         // Consistent with Equals: equal endpoints have the same Ip and Port, so they produce the
         // same sum.
         return this.Ip.GetHashCode() + this.Port;
      }
   }
}
