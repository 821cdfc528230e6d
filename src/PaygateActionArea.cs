/*
 * Gates progress behind a purchase: on entry it either starts buying the product or, if the
 * product is already owned, moves on at once. While the player is inside, Update polls the
 * purchase and moves on as soon as it reports purchased. Leaving forward without the product
 * starts the purchase again and cancels the leave.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PaygateActionArea : PlayerActionArea
{
	public string productID;
	private bool playerOwnProduct;
	public bool IsPurchased { get { return GlobalFarmManagers.instance.actionAreaDB.IsProductPurchased(productID); } }

    bool playerInArea;

	protected override void OnEnterArea(bool fromPrevious, bool fastForward)
	{
        playerInArea = true;
        ActionAreaDatabase actionAreaDB = GlobalFarmManagers.instance.actionAreaDB;
		playerOwnProduct = actionAreaDB.IsProductPurchased(productID);
		if (!playerOwnProduct)
		{
			Debug.Log("Paygate for: " + productID);
			FarmGUIController farmController = FarmGUIController.instance;
			farmController.IAP.BuyProduct(productID);
		}
		else
		{
			EnterNextArea(false);
		}
	}

	private void ParentalLockComplete()
	{
		FarmGUIController.instance.Parents.parentOptions.DisplayWindow(string.Empty);
	}

	protected override IEnumerator OnExitArea(bool toNext)
	{
		if (toNext)
		{
			ActionAreaDatabase actionAreaDB = GlobalFarmManagers.instance.actionAreaDB;
			playerOwnProduct = actionAreaDB.IsProductPurchased(productID);

			if (!playerOwnProduct)
			{
				Debug.Log("Paygate for: " + productID);
				FarmGUIController farmController = FarmGUIController.instance;
				farmController.IAP.BuyProduct(productID);

				// The player stays in this area; playerInArea stays set, so Update keeps polling.
				CancelLeaveArea();
				yield break;
			}
		}

        playerInArea = false;

        yield break;
    }

	private void Update()
	{
        if (playerInArea)
        {
            ActionAreaDatabase actionAreaDB = GlobalFarmManagers.instance.actionAreaDB;
            bool isPurchased = actionAreaDB.IsProductPurchased(productID);

            if (isPurchased)
            {
                EnterNextArea(false);
            }
        }
	}

	protected override void OnForceLeaveArea(bool toNext, bool reset)
	{
        playerInArea = false;
        base.OnForceLeaveArea(toNext, reset);
	}
}
