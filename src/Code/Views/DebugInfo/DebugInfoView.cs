/*
 * Declares a view that adds nothing to BaseView.
 */
using UnityEngine;


namespace Evrivik.RCTM.Views
{
	public class DebugInfoView : BaseView
	{
		public DebugInfoView() {

		}
	}
}
