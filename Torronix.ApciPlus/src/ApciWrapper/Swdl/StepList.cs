/*
 * Keeps download steps sorted by type and type id, and tracks both a current step and a separate
 * iterator over them. AddStep inserts each step at its ordered position, with steps in the
 * LOGON..LOGOFF range grouped by type id first. InitiateCurrentStep and MoveNext walk the list
 * through _current, while GetFirst and GetNext walk it independently. Progress and statistics are
 * summed over the WriteBlockStep entries.
 */
using System.Collections.Generic;
using System.Linq;

namespace Torronix.ApciPlus.ApciWrapper.Swdl
{
    internal class StepList
    {
        private readonly List<WriteBlockStep> _list = new List<WriteBlockStep>();

        /// <summary>
        /// _current drives GetCurrentStep and the methods built on it, while _iterator serves only
        /// GetFirst and GetNext, so both walks can run at once.
        /// </summary>
        private int _current;
        private int _iterator;

        /// <summary>
        /// Outside the LOGON..LOGOFF range, steps are ordered by type then id. Within that range
        /// they are ordered by id then type, so each id's sequence stays together. Example: with
        /// LOGON/1 and LOGON/2 present, adding LOGOFF/1 stops at LOGON/2 (higher id), giving
        /// LOGON/1, LOGOFF/1, LOGON/2.
        /// </summary>
        public void AddStep(ApciDef.StepType uchType, byte uchTypeId = 1)
        {
            var index = 0;
            foreach (var x in _list)
            {
                Helper.MYASSERT(!(x.m_uchStepType == uchType && x.m_uchStepTypeId == uchTypeId), "StepList.AddStep: Attempt to add duplicate entry.");
                if (IsCswStep(x.m_uchStepType) && IsCswStep(uchType))
                {
                    if (x.m_uchStepTypeId == uchTypeId && x.m_uchStepType > uchType)
                    {
                        break; // Insert after CSW1, before CSW2
                    }

                    if (x.m_uchStepTypeId > uchTypeId)
                    {
                        break; // Insert after CSW2, before CSW3	
                    }

                    index++;
                    continue;
                }

                if (x.m_uchStepType > uchType || (x.m_uchStepType == uchType && x.m_uchStepTypeId > uchTypeId))
                {
                    break;
                }

                index++;
            }

            _list.Insert(index, new WriteBlockStep(uchType, uchTypeId));
        }

        private static bool IsCswStep(ApciDef.StepType stepType)
        {
            return stepType >= ApciDef.StepType.WBS_LOGON && stepType <= ApciDef.StepType.WBS_LOGOFF;
        }

        /// <summary>
        /// Returns null when no step has that type and id.
        /// </summary>
        public WriteBlockStep GetStep(ApciDef.StepType uchType, byte uchTypeId = 1)
        {
            return _list.FirstOrDefault(pStep => pStep.m_uchStepType == uchType && pStep.m_uchStepTypeId == uchTypeId);
        }

        public void InitiateCurrentStep()
        {
            _current = 0;
        }

        /// <summary>
        /// The assertion allows _current to equal the count, where GetCurrentStep would index past
        /// the end and the list indexer throws. Callers must stop calling GetCurrentStep once the
        /// last step is passed.
        /// </summary>
        public void MoveNext()
        {
            _current++;
            Helper.MYASSERT((_current <= _list.Count), "StepList::MoveNext: Invalid current step.");
        }

        public WriteBlockStep GetCurrentStep()
        {
            Helper.MYASSERT((_current <= _list.Count), "StepList::GetCurrentStep: Invalid current step.");
            return _list[_current];
        }

        public ApciDef.StepType GetCurrentStepType()
        {
            return GetCurrentStep().m_uchStepType;
        }

        public byte GetCurrentStepTypeId()
        {
            return GetCurrentStep().m_uchStepTypeId;
        }

        /// <summary>
        /// One-based position of the current step, for example 1 right after InitiateCurrentStep.
        /// </summary>
        public uint GetCurrentStepCount()
        {
            Helper.MYASSERT((_current <= _list.Count), "StepList::GetCurrentStepCount: Invalid current step.");
            return (uint)(_current + 1);
        }

        public uint GetTotalNoOfSteps()
        {
            return (uint)_list.Count;
        }

        /// <summary>
        /// Counts all steps of the current type, not the current step's position among them; the
        /// result is cut to a byte.
        /// </summary>
        public byte GetCurrentStepTypeCount()
        {
            var currentType = GetCurrentStepType();
            return (byte)_list.Count(x => x.m_uchStepType == currentType);
        }

        public byte GetTotalNoOfStepsOfCurrentType()
        {
            return GetTotalNoOfStepsOfType(GetCurrentStepType());
        }

        public byte GetTotalNoOfStepsOfType(ApciDef.StepType uchType)
        {
            return (byte)_list.Count(x => x.m_uchStepType == uchType);
        }

        /// <summary>
        /// Only transfer and patch steps count towards work, so the done and total figures ignore
        /// all other step types.
        /// </summary>
        public uint GetWorkDone()
        {
            uint currentTypeCount = 0;
            foreach (var x in _list)
            {
                switch (x.m_uchStepType)
                {
                    case ApciDef.StepType.WBS_TRANSFER_DATA:
                    case ApciDef.StepType.WBS_PATCH:
                    case ApciDef.StepType.WBS_TRANSFER_CSW:
                    case ApciDef.StepType.WBS_TRANSFER_APPDATA:
                        currentTypeCount += x.GetWorkDone();
                        break;
                }
            }
            return currentTypeCount;
        }

        public uint GetWorkTotal()
        {
            uint currentTypeCount = 0;
            foreach (var x in _list)
            {
                switch (x.m_uchStepType)
                {
                    case ApciDef.StepType.WBS_TRANSFER_DATA:
                    case ApciDef.StepType.WBS_PATCH:
                    case ApciDef.StepType.WBS_TRANSFER_CSW:
                    case ApciDef.StepType.WBS_TRANSFER_APPDATA:
                        currentTypeCount += x.GetWorkTotal();
                        break;
                }
            }
            return currentTypeCount;
        }

        /// <summary>
        /// Elapsed time and message counts, unlike work, are summed over every step.
        /// </summary>
        public uint GetElapsedTime()
        {
            return (uint)_list.Sum(x => x.GetElapsedTime());
        }

        public uint GetNoOfMsgsSent()
        {
            return (uint)_list.Sum(x => x.GetNoOfMsgsSent());
        }

        public uint GetNoOfMsgsResent()
        {
            return (uint)_list.Sum(x => x.GetNoOfMsgsResent());
        }

        /// <summary>
        /// Returns null for an empty list; GetNext returns null once it moves past the last step.
        /// </summary>
        public WriteBlockStep GetFirst()
        {
            _iterator = 0;
            return _iterator <= _list.Count - 1 ? _list[_iterator] : null;
        }

        public WriteBlockStep GetNext()
        {
            _iterator++;
            return _iterator <= _list.Count - 1 ? _list[_iterator] : null;
        }
    }
}
