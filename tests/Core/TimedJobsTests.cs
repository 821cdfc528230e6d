using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Tests.Core
{
	public class TimedJobsTests : EngineTest
	{
		[Fact]
		public void DelayedJobRunsAfterItsWaitAndTerminatedOneNever()
		{
			EngineHost.BuildScene(() => new GameObject("Jobs").AddComponent<TimedJobs>());
			var ran = new List<string>();
			TimedJobs.EnqueueJob("late", 1f, () => ran.Add("late"));
			TimedJobs.EnqueueJob<string>("arg", 0.5f, s => ran.Add(s), "with argument");
			TimedJobs.EnqueueJob("cancelled", 0.5f, () => ran.Add("cancelled"));
			Assert.True(TimedJobs.TerminateJob("cancelled"));

			EngineHost.StepSeconds(0.6f);
			Assert.Equal(new[] { "with argument" }, ran);
			EngineHost.StepSeconds(0.5f);
			Assert.Equal(new[] { "with argument", "late" }, ran);
		}
	}
}
