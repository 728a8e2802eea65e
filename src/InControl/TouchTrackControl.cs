// Stand-in for InControl's TouchTrackControl with the TouchEvent added to it; kept in src/ because the
// event carries NWCommon.EventArgs<Touch>, which stubs/ cannot reference.
using System;
using UnityEngine;

namespace InControl
{
	public class TouchTrackControl : MonoBehaviour
	{
		public event EventHandler<NWCommon.EventArgs<Touch>> TouchEvent;

		/// Hands a touch on this control (its phase says began, moved or ended) to the subscribers.
		public void ReceiveTouch(Touch touch)
		{
			if (TouchEvent != null) TouchEvent(this, new NWCommon.EventArgs<Touch>(touch));
		}
	}
}
