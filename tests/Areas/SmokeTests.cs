using UnityEngine;
using Xunit;
using static Tests.Areas.Parts;

namespace Tests.Areas
{
	public class SmokeTests : AreaTest
	{
		[Fact]
		public void FarmBuilds()
		{
			var farm = Farm.Build();
			EngineHost.Step(10);
			NoExceptions();
			Assert.NotNull(farm.player);
		}
	}
}
