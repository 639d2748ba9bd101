using UnityEngine;


namespace Mitosis
{
    /// <summary>
    /// To build a game using the Core, inherit StatDataManager and insert 
    /// your derivative of StatData
    /// </summary>
	public class StatManager : BaseManager<StatManager>
	{
        /// <summary>
        /// Calls the overridable setup hook, which is empty here.
        /// </summary>
        public static void Initialize()
        {
            StatManager.Instance.CustomInitialize();
        }

		protected virtual void CustomInitialize()
		{

		}

        protected override void CustomDispose()
        {

        }
	}
}
