using System;
using System.Linq;

namespace Torronix.Vocom2Rp1210Client
{
   // from RP1210 Standard - maximum of 128 connections
   // this class keeps track of valid client ids;
   internal class ClientIdIsCollection
   {
      /// <summary>
      /// Ids are slot indexes from 0 to max - 1; count tracks how many are in use.
      /// </summary>
      private int _max;
      private bool[] clientIds;
      private int count;

      private readonly object syncObject = new object();

      public ClientIdIsCollection(int max)
      {
         _max = max;
         clientIds = new bool[_max];
      }

      // returns 131 when no free client ids
      public int GetNextClientId()
      {
         lock (syncObject)
         {
            // Returns the lowest free slot.
            if (count < _max)
            {
               count++;

               for (int i = 0; i < _max; i++)
               {
                  if (clientIds[i] == false)
                  {
                     clientIds[i] = true;
                     return i;
                  }
               }
            }

            // 131 signals that no id is free; it is only unambiguous while max is at most 131.
            return 131;
         }
      }

      // returns true on success, false if id is not valid
      public bool FreeClientId(int id)
      {
         lock (syncObject)
         {
            // An out-of-range id throws instead of returning false.
            if (id < 0 || id >= _max)
            {
               throw new ArgumentException("ClientId not valid", "id");
            }

            if (clientIds[id] == true)
            {
               count--;
               clientIds[id] = false;
               return true;
            }
         
            // Freeing an id that is already free returns false and leaves count unchanged.
            return false;
         }
      }
   }
}
