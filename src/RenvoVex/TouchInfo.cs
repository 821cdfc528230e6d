// The player states name this class RenvoVex.TouchInfo, while TapSequencer.cs and TapHandler.cs
// (global namespace, no using RenvoVex) name it TouchInfo; the alias makes both names this one class.
global using TouchInfo = RenvoVex.TouchInfo;

using UnityEngine;

namespace RenvoVex
{
	/// <summary>
	/// The pointer for the current frame, shared by every tap handler through TapSequencer.touch:
	/// held, pressed this frame, released this frame, and the screen position.
	/// </summary>
	public class TouchInfo
	{
		public bool down;

		public bool first;

		public bool last;

		public Vector3 position;

		public TouchInfo()
		{
		}

		public TouchInfo(bool down, bool first, bool last, Vector3 position)
		{
			this.down = down;
			this.first = first;
			this.last = last;
			this.position = position;
		}

		/// <summary>
		/// Called on the first frame of a press: a new press starts without the release of the one
		/// before it.
		/// </summary>
		public void ResetTouch()
		{
			last = false;
		}
	}
}
