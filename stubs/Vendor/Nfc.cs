// Stand-in for the NFC reader plug-in's reader-list notice (Nfc.Nfc.ReadersUpdated), raised when a reader is
// attached or detached. There is no reader hardware: a test or the start program calls
// Nfc.Nfc.SimulateReadersUpdated() when a reader comes or goes. (Scanned toys arrive through
// Toys.ToyEventManager.SimulateScan.) Handlers of an earlier engine run are dropped (EngineHost.Generation).
using System;
using UnityEngine;

namespace Nfc
{
	public static class Nfc
	{
		static Action readersUpdated;
		static int generation;

		static void Fresh()
		{
			if (generation != EngineHost.Generation)
			{
				generation = EngineHost.Generation;
				readersUpdated = null;
			}
		}

		public static event Action ReadersUpdated
		{
			add { Fresh(); readersUpdated += value; }
			remove { Fresh(); readersUpdated -= value; }
		}

		// Stand-in: a reader was attached or detached.
		public static void SimulateReadersUpdated()
		{
			Fresh();
			if (readersUpdated != null)
			{
				readersUpdated();
			}
		}
	}
}
