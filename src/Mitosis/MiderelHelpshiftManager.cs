/*
 * Subclasses HelpshiftManager with an empty constructor and an Internal_UpdateMetaData override
 * that does nothing.
 */
using UnityEngine;
using Mitosis;

namespace Mitosis
{
    public class MiderelHelpshiftManager : HelpshiftManager
    {
        public MiderelHelpshiftManager()
        {
        }

        protected override void Internal_UpdateMetaData()
        {
        }
    }
}
