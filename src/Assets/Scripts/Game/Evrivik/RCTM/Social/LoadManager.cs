using UnityEngine;
using Copper.Module.ViewManagerSystem;

namespace Evrivik.RCTM.Social
{
	/// <summary>
	/// Load manager.
	/// </summary>
	public class LoadManager : MonoBehaviour
	{
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="Evrivik.RCTM.Social.LoadManager"/> class.
		/// </summary>
		public LoadManager ()
		{
		}
		#endregion
		/// <summary>
		/// Start this instance.
		/// </summary>
		public void	Start()
		{			
			ViewManager.Instance.AddView(ViewID.InterstitialLoadingView, null);

			ParkManager.OpenPark();
		}
	}
}
