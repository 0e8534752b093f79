/*
 * A lock record with caller, client, partner and user identity fields, a date, the product,
 * operation info and an optional status. NodeIds goes through NodeIdConverter, so each entry
 * becomes a Tea2PlusNodeId, a Tea2NodeId, or null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Torronix.GDSP.NAMS.Contract.Converters;

namespace Torronix.GDSP.NAMS.Contract
{
    public class SwLockedNode
    {
        public string Caller { get; set; }

        public string CallerType { get; set; }

        public string ClientId { get; set; }

        /// <summary>
        /// This is a non-nullable DateTime, so a missing date reads as DateTime.MinValue.
        /// </summary>
        public DateTime Date { get; set; }

        public string Id { get; set; }

        public string JobId { get; set; }

        /// <summary>
        /// Lock nodes.
        /// </summary>
        [JsonConverter(typeof(NodeIdConverter))]
        public List<INodeId> NodeIds { get; set; }

        public OperationInfo OperationInfo { get; set; }
        
        public string PartnerId { get; set; }

        public string PartnerName { get; set; }

        public ProductId ProductId { get; set; }

        public SwLockStatusType? SwLockStatus { get; set; }

        public string UserId { get; set; }
    }
}
