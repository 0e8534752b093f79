/*
 * Fetches from a security source what unlocks each access level of the nodes' MSWs.
 */
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class SecurityDataTask : Task
    {
        private readonly ISecuritySource securitySource;
        private readonly List<string> msws;
        private IDictionary<string, LevelSecurityData> result;

        public SecurityDataTask(ISecuritySource securitySource, Tea2PlusNode node, int priority)
            : this(securitySource, new INode[] { node }, priority)
        {
        }

        public SecurityDataTask(ISecuritySource securitySource, IEnumerable<INode> nodes, int priority)
            : base(priority)
        {
            this.securitySource = securitySource;
            msws = nodes.Select(n => n.MswPartnumber).Where(m => m != null).Distinct().ToList();
            ProgressTracker = new BinaryProgressTracker();
        }

        public override void Execute()
        {
            result = securitySource.GetSecurityData(msws);
            Set(TaskState.Completed);
        }

        /// <summary>
        /// The security data by MSW part number; null until the task is done.
        /// </summary>
        public IDictionary<string, LevelSecurityData> GetResult()
        {
            return result;
        }
    }
}
