/*
 * Builds the scene's Coordinator and what it talks with: three speaker characters, the tutorial's
 * conversations, cameras and board slots, and one story loop per playthrough. Character and Conv
 * are the factories. Conv reads the internalChar and guideChar fields, so BuildCoordinator fills
 * those before it makes any conversation. The UI build later reads the same three fields to give
 * the dialog manager its speakers, so that step needs BuildCoordinator to have run first.
 */
using System.Collections.Generic;
using UnityEngine;
using static Example.SceneKit;

namespace Example
{
	/// <summary>
	/// The story side of scene 1: the Coordinator, its speakers, the tutorial's conversations and a
	/// conversation loop per playthrough. A line by "Internal" is a command or a wait
	/// (Coordinator.ExecuteCommand).
	/// </summary>
	public static partial class Scenes
	{
		/// <summary>
		/// Shared by Conv, BuildCoordinator and the UI's BuildStory; each BuildCoordinator call
		/// replaces all three.
		/// </summary>
		static DCharacter internalChar, guideChar, terratusChar;

		/// <summary>
		/// Makes a speaker object named "CHR_" plus the name, at pitch 1, with one avatar sprite
		/// looked up under the same name; "Tutorial" gives CHR_Tutorial with
		/// Art.Sprite("Tutorial").
		/// </summary>
		static DCharacter Character(Transform parent, string name, DCharacter.Positions position)
		{
			var c = Make<DCharacter>("CHR_" + name, parent);
			c.Name = name;
			c.Position = position;
			c.Pitch = 1f;
			c.AvatarSprites = new[] { Art.Sprite(name) };
			return c;
		}

		/// <summary>
		/// Turns each string into one conversation instance in the given order, so a leading
		/// command line comes before the text that follows it.
		/// </summary>
		static Conversation Conv(Transform parent, string name, params string[] lines)
		{
			var conv = Make<ConversationInstance>(name, parent);
			var instances = new List<ConversationData.Instance>();
			foreach (var line in lines)
			{
				// "> text" is an Internal command line; any other line is spoken by the guide.
				bool cmd = line.StartsWith(">");
				// For "> tapui Shop" the instance gets the Internal speaker at variant -1 and the
				// text "tapui Shop", with the marker and surrounding spaces removed; guide lines
				// keep their text unchanged and use variant 0.
				instances.Add(new ConversationData.Instance
				{
					Character = cmd ? new DCharacterVariant(internalChar, -1) : new DCharacterVariant(guideChar, 0),
					Text = cmd ? line.Substring(1).Trim() : line,
				});
			}
			conv.Conversation = new ConversationData { Instances = instances.ToArray() };
			return conv;
		}

		static Coordinator BuildCoordinator(GameSceneRefs r, Game game)
		{
			var coord = Make<Coordinator>("Coordinator", r.GameRoot.transform);
			coord.Game = game;
			coord.DynamicStateNames = new string[0];
			coord.DynamicCounters = new[] { "ConvTriggers", "Once" };

			var chars = Obj("Characters", coord.transform).transform;
			// These must be set before the first Conv call below, which reads them.
			internalChar = Character(chars, "Internal", DCharacter.Positions.Centre);
			guideChar = Character(chars, "Tutorial", DCharacter.Positions.Left);
			terratusChar = Character(chars, "Terratus", DCharacter.Positions.Right);
			coord.References = new Coordinator.ReferenceData
			{
				Internal = internalChar,
				Sound_TowerPopIn = Sound("TowerPopIn", coord.transform),
				Sound_CamZoom = Sound("CamZoom", coord.transform),
			};

			var t = Obj("Tutorial", coord.transform).transform;
			var speech = new Coordinator.TutorialData.SpeechData
			{
				Introduction = Conv(t, "Introduction", "> tapentity EBox", "A crate has arrived! Tap it to open it."),
				OpenBox = Conv(t, "OpenBox", "A tower! It shoots the enemies and earns you scraps."),
				BuyTower0 = Conv(t, "BuyTower0", "> tapui Shop", "Open the shop to buy another tower."),
				BuyTower1 = Conv(t, "BuyTower1", "> tapshop 0", "Buy a tower with your scraps."),
				BuyTower2 = Conv(t, "BuyTower2", "> tapui ShopClose", "Well done. Close the shop."),
				Merge = Conv(t, "Merge", "> dragentity ETower 0", "Drag one tower onto an equal one to merge them."),
				PreTech = Conv(t, "PreTech", "> tapui Tech", "Research brings crates by themselves. Open the upgrades."),
				OpenTech = Conv(t, "OpenTech", "> tapui Tech", "Open the upgrades."),
				BuyDrop = Conv(t, "BuyDrop", "> taptech CrateDrop", "Research crate delivery."),
				CloseTech = Conv(t, "CloseTech", "> tapui TechClose", "Close the upgrades."),
				TechCongrats = Conv(t, "TechCongrats", "Crates will now drop by themselves."),
				OpenRank = Conv(t, "OpenRank", "> tapui RankBtn", "You rose in rank! Open your rank."),
				SpendXP = Conv(t, "SpendXP", "Choose a bonus."),
				CloseRank = Conv(t, "CloseRank", "Your bonus is active. Close the rank."),
				ToStage0 = Conv(t, "ToStage0", "> tapui StagePrev", "A new land! Go back when you need to."),
				TavernFinished = Conv(t, "TavernFinished", "The tavern is complete!"),
				TavernFinishedReturn = Conv(t, "TavernFinishedReturn", "Welcome back to your finished tavern."),
			};

			// Entities 3 to 8 are cast to ESlot, so the stage needs at least nine entities and
			// those six must be slots, or the cast throws.
			var stage0 = r.Stage0;
			var slots = stage0.Entities;
			coord.Tutorial = new Coordinator.TutorialData
			{
				Speech = speech,
				// Close on the first row, then the first two rows, then the whole board.
				S0Cam0 = StageCamera("TutorialCam0", stage0.transform, 5f, 5f, 45f, -1.1f),
				S0Cam1 = StageCamera("TutorialCam1", stage0.transform, 6.5f, 6.5f, 45f, -0.55f),
				S0Cam2 = StageCamera("TutorialCam2", stage0.transform, 8f, 8f, 45f),
				Slots0 = new[] { (ESlot)slots[3], (ESlot)slots[4], (ESlot)slots[5] },
				Slots1 = new[] { (ESlot)slots[6], (ESlot)slots[7], (ESlot)slots[8] },
			};

			// A story loop per playthrough: conversations as the towers grow, and at the turns.
			var loops = new List<CONV_Loop>();
			// Two loops, Loop0 and Loop1, each with its own trigger and conversation objects;
			// Loops keeps them in that order.
			for (int p = 0; p < 2; p++)
			{
				var loop = Make<CONV_Loop>("Loop" + p, coord.transform);
				var triggers = new List<CONV_Trigger>();
				// One trigger per level: for 3f the trigger is named "Tower3" and says "Your
				// towers reach level 3.", since a whole float prints without a decimal part.
				float[] levels = { 3f, 6f, 12f };
				foreach (var level in levels)
				{
					var trig = Make<CONV_Trigger>("Tower" + level, loop.transform);
					trig.RequiredTower = level;
					trig.Conversation = Conv(trig.transform, "Talk", "Your towers reach level " + level + ". The orcs grow nervous.");
					triggers.Add(trig);
				}
				loop.Triggers = triggers.ToArray();
				loop.GameStart = Conv(loop.transform, "GameStart", "A new age begins.");
				loop.PrestigeBegin = Conv(loop.transform, "PrestigeBegin", "Everything you built turns to gems.");
				loop.PrestigeEnd = Conv(loop.transform, "PrestigeEnd", "Build again, stronger.");
				// Opens with the "tavern" command ahead of the greeting.
				loop.TavernVisit = Conv(loop.transform, "TavernVisit", "> tavern", "Welcome to the tavern. Souls are paid here.");
				loops.Add(loop);
			}
			coord.Loops = loops.ToArray();
			return coord;
		}
	}
}
