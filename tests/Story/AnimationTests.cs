using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Tests.Story
{
	// The story animating its actors and the player: repeated animations and emotes, emote icons, materials,
	// switching things on and off, and animator settings.
	public class AnimationTests : StoryTest
	{
		/// <summary>
		/// The fox's two bool animations must take turns and never be on together, while the player
		/// loops a dance emote. Both repeats stop once Enough reaches 1.
		/// </summary>
		[Fact]
		public void RepeatedAnimationsRunUntilTheirFinishConditionsHold()
		{
			Animator fox = null;
			var a = BuildArea(1, s =>
			{
				fox = MakeAnimator(s.Actor("Fox"));
				var enough = Var(s, "Enough");
				var done = s.Condition<VariableStoryCondition>(0);
				done.condition.variable = enough;
				done.condition.compareType = IntStoryVariable.CompareTypes.EqualTo;
				done.condition.compareValue = 1;

				var repeat = s.Action<RepeatAnimationsStoryAction>(0);
				repeat.actorAnimator = fox;
				repeat.waitBetweenAnimations = 0.2f;
				repeat.finishedConditions = new StoryCondition[] { done };
				repeat.animations = new[]
				{
					new RepeatAnimationsStoryAction.Animation { animParamName = "wave", animParamIsBool = true, animTime = 0.3f, animEmote = EmoteIDs.Undefined },
					new RepeatAnimationsStoryAction.Animation { animParamName = "bow", animParamIsBool = true, animTime = 0.3f, animEmote = EmoteIDs.Undefined },
				};
				var dance = s.Action<RepeatAnimationsStoryAction>(0);
				dance.actorIsPlayer = true;
				dance.finishedConditions = new StoryCondition[] { done };
				dance.waitBetweenAnimations = 0.1f;
				dance.animations = new[] { new RepeatAnimationsStoryAction.Animation { animEmote = EmoteIDs.Dancing, animTime = 5f } };
				// Three seconds in, this sets Enough to 1 and meets the shared finish condition of
				// both repeats.
				SetVar(s, 0, enough, IntStoryVariable.AssignTypes.Set, 1).actionDelay = 3f;
			});
			Enter(a);
			var seen = new HashSet<string>();
			for (int frame = 0; frame < 75; frame++)
			{
				EngineHost.Step();
				// One animation's bool is cleared before the next one is set, so both are never
				// true in the same frame.
				Assert.False(fox.GetBool("wave") && fox.GetBool("bow"));
				if (fox.GetBool("wave")) seen.Add("wave");
				if (fox.GetBool("bow")) seen.Add("bow");
			}
			Assert.Equal(new HashSet<string> { "wave", "bow" }, seen);
			Assert.True(playerAnimator.GetBool("emoteLoop"));

			// By now the finish condition has held, so both repeats have ended: the fox's bools
			// and the player's emote loop must be off.
			EngineHost.StepSeconds(0.7f);
			Assert.True(a.area.AreaDone);
			Assert.False(fox.GetBool("wave") || fox.GetBool("bow"));
			Assert.False(playerAnimator.GetBool("emoteLoop"));
			Assert.False(Exceptions(), ExceptionText());
		}

		[Fact]
		public void EmoteIconsMaterialsAndSwitchesFollowTheStory()
		{
			Material plain = new Material(Shader.Find("Standard")), spots = new Material(Shader.Find("Standard"));
			MeshRenderer hide = null;
			GameObject lamp = null, prop = null;
			Collider gate = null;
			// The icon prefab needs a sprite renderer and an animator; CharacterEmote places a
			// copy under the player, found below as "EmoteIcon(Clone)".
			var emote = EngineHost.CreatePrefab(() => { var i = new GameObject("EmoteIcon"); i.AddComponent<SpriteRenderer>(); MakeAnimator(i); return i; });
			var icons = player.gameObject.AddComponent<CharacterEmote>();
			icons.emoteIconPrefab = emote;
			// The following area is needed so EnterNextArea can leave this one and run its
			// deinitialize steps.
			var next = BuildArea(1, s => { }, "next");
			var a = BuildArea(1, s =>
			{
				var sleepy = s.Action<EmoteStoryAction>(0);
				sleepy.playerIsParent = true;
				sleepy.emoteID = MCEmoteIDs.Sleepy;
				sleepy.disableAfterTime = true;
				sleepy.disableTime = 0.5f;

				hide = s.Actor("Cow").AddComponent<MeshRenderer>();
				// Both slots start plain, and only slot 1 is swapped. resetAtDeinitialize restores
				// it when the area is left.
				hide.sharedMaterials = new[] { plain, plain };
				var look = s.Action<MaterialStoryAction>(0);
				look.renderer = hide;
				look.materialIndex = 1;
				look.material = spots;
				look.resetAtDeinitialize = true;

				lamp = s.Actor("Lamp");
				gate = s.Actor("Gate").AddComponent<BoxCollider>();
				var off = s.Action<EnableDisableStoryAction>(0);
				off.gameObj = lamp;
				off.collider = gate;

				// Scenery set up by its animator settings when the scene loads.
				prop = new GameObject("Windmill");
				var windmill = MakeAnimator(prop);
				var settings = prop.AddComponent<AnimatorSettings>();
				settings.animator = windmill;
				settings.parameters = new[] { new AnimateStoryAction.ParameterUpdate { name = "spin", type = AnimateStoryAction.ParameterType.Bool, boolValue = true } };
			});
			a.area.NextArea = next.area;
			// Checked before Enter: the animator settings take effect at build time, not when the
			// area is entered.
			Assert.True(prop.GetComponent<Animator>().GetBool("spin"));
			Enter(a);
			EngineHost.Step(3);

			var icon = player.transform.Find("EmoteIcon(Clone)");
			Assert.True(icon.gameObject.activeSelf);
			Assert.Same(spots, hide.sharedMaterials[1]);
			Assert.False(lamp.activeSelf);
			Assert.False(gate.enabled);
			// The icon's disableTime of 0.5 s has passed within this second.
			EngineHost.StepSeconds(1f);
			Assert.False(icon.gameObject.activeSelf);
			Assert.True(a.area.AreaDone);

			// Leaving the area takes the material back and the emote icon away.
			a.area.EnterNextArea();
			EngineHost.StepUntil(() => Map.CurrentArea == next.area, 3f);
			Assert.Same(plain, hide.sharedMaterials[1]);
			// The material is back as soon as the next area is current, but the icon only
			// disappears after one more step.
			EngineHost.Step();
			Assert.Null(player.transform.Find("EmoteIcon(Clone)"));
			Assert.False(Exceptions(), ExceptionText());
		}
	}
}
