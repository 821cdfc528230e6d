using UnityEngine;
using Xunit;

namespace Tests.Core
{
	// The story text and word prompt controllers hand their static instance back when destroyed.
	public class StoryControllerInstanceTests : EngineTest
	{
		[Fact]
		public void DestroyedControllersNoLongerHoldTheirStaticInstance()
		{
			StoryTextController text = null;
			WordPromptController prompt = null;
			EngineHost.BuildScene(() =>
			{
				text = new GameObject("StoryText").AddComponent<StoryTextController>();
				var sentence = new GameObject("Sentence").AddComponent<GUIWindow>();
				sentence.eventReceivers = new GameObject[0];
				text.sentenceParent = sentence;
				prompt = new GameObject("WordPrompt").AddComponent<WordPromptController>();
			});
			EngineHost.Step();
			Assert.Same(text, StoryTextController.instance);
			Assert.Same(prompt, WordPromptController.instance);

			Object.Destroy(text.gameObject);
			Object.Destroy(prompt.gameObject);
			EngineHost.Step();

			Assert.True(ReferenceEquals(StoryTextController.instance, null));
			Assert.True(ReferenceEquals(WordPromptController.instance, null));
		}
	}
}
