using System;

namespace Torronix.Vocom2Rp1210Client
{
   // Singleton class representing a socket to the Vocom adapter
   class AdapterTcpConnection
   {
      // private variables
      private MessageDispatcher Dispatcher;

      // private constructor
      private AdapterTcpConnection()
      {
         Dispatcher = new MessageDispatcher();
      }

      // static components
      private static AdapterTcpConnection instance = new AdapterTcpConnection();

      // public static getter
      public static AdapterTcpConnection Instance { get { return instance; }}


      // public methods


      // Does everything to set up connection including tcp connection, ssl connection, start listener
      // arguments endpoint = ip address and port number to connect to
      //           useSSl   = true if SSL should be used
      public StreamConnection Connect(Endpoint endpoint, bool useSSl)
      {
         // The factory must be assigned before the first call, since nothing here sets
         // Architecture.NetFactory.
         ITcpClient client = Architecture.NetFactory.CreateTcpClient();

         client.Connect(endpoint);

         System.IO.Stream stream = null;

         if (useSSl)
         {
            // The stream is wrapped but no handshake is started here; leaveInnerStreamOpen is
            // false, so disposing the SslStream also closes the socket stream.
            stream = new System.Net.Security.SslStream(client.GetStream(), false, this.UserCertificateValidationCallback);
         }
         else
         {
            stream = client.GetStream();
         }

         // Both branches assign a stream, so the null return below only happens if GetStream
         // itself yields null.
         if (stream != null)
         {
            StreamConnection connection = new StreamConnection(stream, this.Dispatcher, endpoint.Ip);

            // A connection that reports itself closed right after construction is treated as a
            // failed connect.
            if (!connection.IsConnected)
            {
               stream.Dispose();
               IDisposable disposableClient = client as IDisposable;
               if (disposableClient != null) disposableClient.Dispose();
               throw new Exception("Could not connect.");
            }

            return connection;
         }

         return null;
      }

      private bool UserCertificateValidationCallback(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
      {
         // Certificate acceptance is delegated entirely to the shared security helper.
         return ApciPlus.Utilities.Security.UserCertificateValidation(sender, certificate, chain, sslPolicyErrors);
      }
   }
}
