// Stand-in for the NFC reader plug-in's reader-list notice (Nfc.Nfc.ReadersUpdated), raised when a reader is
// attached or detached. There is no reader hardware: a test or the start program calls
// Nfc.Nfc.SimulateReadersUpdated() when a reader comes or goes. (Scanned toys arrive through
// Toys.ToyEventManager.SimulateScan.)
using System;

namespace Nfc
{
	public static class Nfc
	{
		public static event Action ReadersUpdated;

		// Stand-in: a reader was attached or detached.
		public static void SimulateReadersUpdated()
		{
			if (ReadersUpdated != null)
			{
				ReadersUpdated();
			}
		}
	}
}
