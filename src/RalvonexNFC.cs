/*
 * Subscribes to toy read events while enabled and passes each read type to OnNFCInput, never
 * consuming the event.
 */
using UnityEngine;
using Toys;

public abstract class RalvonexNFC : MonoBehaviour, IToyEventReceiver {

	protected abstract void OnNFCInput (ToyType type);

	public string ReceiverName {get{return "RalvonexNFC";}}

	protected void OnEnable()
	{
		ToyEventManager.SubscribeReadEvents(this);
	}
	
	protected void OnDisable()
	{
		ToyEventManager.UnsubscribeReadEvents(this);
	}

	public void OnToyRead (ToyEventData toyData, out bool consumeEvent) 
	{
		consumeEvent = false;

		// The three alpha types first trigger an extra call with a mapped type (A to NemieB, B to
		// NemieA, C to NemieC), so each of them produces two calls.
		if(toyData.type == ToyType.AlphaNemieA)
		{
			OnNFCInput(ToyType.NemieB);
		}
		else if(toyData.type == ToyType.AlphaNemieB)
		{
			OnNFCInput(ToyType.NemieA);
		}
		else if(toyData.type == ToyType.AlphaNemieC)
		{
			OnNFCInput(ToyType.NemieC);
		}

		OnNFCInput(toyData.type);
	}
}
