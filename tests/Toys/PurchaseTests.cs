using UnityEngine;
using Xunit;

namespace Tests.ToyJobs
{
	// The end of the purchase flow: the buy button of the parent options asks RalvonexIAP, which records the
	// product in the area database and reports success. (The prompt and parent lock before it are tested in
	// tests/Gui.) What the purchase records outlives the run.
	public class PurchaseTests : FarmTest
	{
		IAPParentOptions options;
		IAPPurchaseSuccessWindow success;
		ActionAreaDatabase database;

		void Build()
		{
			BuildFarm(() =>
			{
				database = managers.gameObject.AddComponent<ActionAreaDatabase>();
				database.products = new[] { new ActionAreaDatabase.ProductGroup { productID = "pack", areaIDs = new[] { "com.test.paid" } } };
				managers.actionAreaDB = database;
				new GameObject("IAP").AddComponent<RalvonexIAP>();

				var iapGo = Scene.Child(gui, "IAPGUI");
				farmGui.IAP = iapGo.AddComponent<IAPGUIController>();
				farmGui.IAP.PurchaseProductWindow = Scene.Child(iapGo, "Prompt").AddComponent<IAPPurchaseProductWindow>();
				farmGui.IAP.PurchaseProductWindow.gameObject.SetActive(false);
				success = farmGui.IAP.PurchaseSuccessfulWindow = Scene.Child(iapGo, "Bought").AddComponent<IAPPurchaseSuccessWindow>();
				success.itemNameText = Scene.Child(success.gameObject, "Name").AddComponent<BadaTextMesh>();
				success.gameObject.SetActive(false);

				options = farmGui.Parents.parentOptions;
				options.generalOptions = Scene.Child(options.gameObject, "General");
				options.purchaseOptions = Scene.Child(options.gameObject, "Purchase");
				options.buyButton = MakeButton(options.purchaseOptions, "Buy", null, "");
			});
			// As GeneralInitialization does on waking.
			CalmStore.StorageHelper.CreateHelper();
		}

		[Fact]
		public void BuyButton_RecordsTheProduct_ShowsSuccess_AndTheProductIsStillOwnedNextRun()
		{
			Build();
			Assert.False(database.IsAreaPurchased("com.test.paid"));
			farmGui.Parents.Open("pack");
			EngineHost.StepSeconds(0.5f);
			Assert.True(options.isOpen);

			options.buyButton.SimulateClick();
			Assert.True(Logged("[RalvonexIAP] Purchase complete: pack"));
			EngineHost.StepSeconds(0.5f);
			Assert.False(options.isOpen);
			Assert.True(success.isOpen);
			Assert.Equal("pack", success.itemNameText.text);
			Assert.True(database.IsAreaPurchased("com.test.paid"));
			EngineHost.Step(2);

			Restart();
			Build();
			Assert.True(database.IsProductPurchased("pack"));
			Assert.True(database.IsAreaUnlocked("com.test.paid"));
		}
	}
}
