/*
 * A level script for the Apollo section. It attaches per-character handlers and runs level logic
 * for each frame, chosen by level name. ApolloPowersUpdate gives a character with Apollo powers a
 * full shield while an active healing object or a living Asclepian is near and the raycast to it
 * returns Vector2.Zero. ApolloUpdate drives the Apollo fight in the upper palace once
 * "ApolloNoLights" fires: flight speed, shield swaps, the darkness brush, grounded phases and
 * teleports. The public fields keep the fight's timers and thresholds between calls. Update runs
 * the cutscene, the Daphne watering quest and the stable horses.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury;
using ProjectMercury.Renderers;

namespace Quasatia
{
	namespace Play
	{
		[Serializable]
		public class Apollo : LevelScript
		{
			/// <summary>
			/// Engine time before which no further teleport may happen, set 10 seconds past each
			/// jump.
			/// </summary>
			public double NextTransport;
			/// <summary>
			/// Engine time until which Apollo stays grounded after entering a ground phase.
			/// </summary>
			public double OnGroundTime;
			/// <summary>
			/// End time of the opening cutscene, where 0 means it has not started yet.
			/// </summary>
			public double ApolloCutscene_EnabledTime;
			public bool ApolloCutscene_Disabled;
			/// <summary>
			/// Health percentage below which a hit may cause a teleport, lowered by 13 after each
			/// jump: 95, 82, 69, 56 and so on.
			/// </summary>
			public float NextHealthTransport = 95;
			/// <summary>
			/// Health percentage below which Apollo enters a ground phase, lowered by 20 each time:
			/// 75, 55, 35, 15.
			/// </summary>
			public float NextOnGround = 75;

			public Apollo()
			{
				Section = "Apollo";
			}

			public override void SetupFunctions(Entity Ent)
			{
				if (Ent.Type == EntityType.CHARACTER)
				{
					Character C = Ent as Character;
					//Solar Powers
					if (C.Class.ApolloPowers)
						C.PreUpdate += ApolloPowersUpdate;
					// The boss handler is attached only in the upper palace level, so characters
					// of the same class elsewhere fly normally.
					if (C.Classname.Contains("apollo") && Ent.Engine.Levelname == "Apollo-upperpalace")
						C.PreUpdate += ApolloUpdate;
				}
			}

			public void ApolloPowersUpdate(Entity Ent)
			{
				Character C = Ent as Character;
				// The potion is cleared on every call, so the shield lasts only for calls where
				// some source still qualifies.
				C.CurrentCodeSetPotions = PotionType.NONE;
				if (C.State == CharacterState.DEAD)
					return;
				foreach (var go in C.Engine.GameObjectsList)
				{
					if (go.Class.ApolloHeal && go.Body != null)
					{
						if (Vector2.Distance(C.Body.Position, go.Body.Position) < 27)
						{
							if (go.On == true &&
								Ent.Engine.Raycast(C.Body.Position, go.Body.Position, C.Body, go.Body) == Vector2.Zero)
							{
								// The particle line ends at the object's body position minus its
								// ParticleOffset, rotated by the object's rotation and converted
								// to sim units.
								Particles.TriggerLine(C, Particles.background_invuln_fire, C.Position, go.Body.Position -
									ConvertUnits.ToSimUnits(Util.RotateZ(new Vector2(0, go.Class.ParticleOffset), go.Rotation)));
								C.CurrentCodeSetPotions = PotionType.FULLSHIELD;
							}
						}
					}
				}
				// A living "Asclepian" within 27 units counts as a shield source too. Its raycast
				// is aimed at its ShotPosition, not at its body.
				foreach (var ch in Ent.Engine.CharacterList)
				{
					if (ch.Name == "Asclepian")
					{
						if (ch.State != CharacterState.DEAD &&
							Vector2.Distance(C.Body.Position, ch.Body.Position) < 27)
						{
							Vector2 ScorpPos = ch.ShotPosition;
							if (Ent.Engine.Raycast(C.Body.Position, ScorpPos, C.Body, ch.Body) == Vector2.Zero)
							{
								Particles.TriggerLine(C, Particles.background_invuln_fire, C.Position, ScorpPos);
								C.CurrentCodeSetPotions = PotionType.FULLSHIELD;
							}
						}
					}
				}
			}

			public void ApolloUpdate(Entity Ent)
			{
				Character C = Ent as Character;
				if (!C.Engine.IsTriggered("ApolloNoLights"))
					return;
				// A hit within the last 5 seconds doubles the flying top speed and postpones the
				// next random attribute pick by 5 seconds. Otherwise flight drops to half speed.
				if (C.LastHit > C.Engine.Time - 5)
				{
					C.AI_NextRandomAttributes = C.Engine.Time + 5;
					C.AIMaxSpeedRandom_Fly = C.Class.Maxspeed_Fly * 2;
				}
				else
					C.AIMaxSpeedRandom_Fly = C.Class.Maxspeed_Fly * 0.5f;

				if (C.State != CharacterState.FLYING)
				{
					// On foot the Aspis is added if it is missing, and slot 1's first item is
					// equipped whenever the current offhand item has no shield. In flight, slot
					// 0's first item replaces any shield.
					if (!C.OffhandInventory.InventorySlotsDictionary.ContainsKey("Shields\\Aspis"))
						InventoryFunc.AddItem(C, "Shields\\Aspis");
					if (C.OffhandInventory.CurrentItem.ShieldSize == ShieldSize.NONE)
						InventoryFunc.SwitchToItem(C, C.OffhandInventory.InventorySlots[1].Items[0].Item);
				}
				else
				{
					if (C.OffhandInventory.CurrentItem.ShieldSize != ShieldSize.NONE)
						InventoryFunc.SwitchToItem(C, C.OffhandInventory.InventorySlots[0].Items[0].Item);
				}
				Brush Brush = Ent.Engine.EntityByTagOrID("darkness") as Brush;
				if (C.State == CharacterState.DEAD)
				{
					// Fades 10% per call toward white, and hides the darkness brush once blue
					// passes 245, where the byte lerp stops gaining.
					Brush.Color = Color.Lerp(Brush.Color, Color.White, 0.1f);
					if (Brush.Color.B > 245)
						Brush.NonVisible = true;
				}
				else
				{
					// A brush hidden by an earlier death is reset to transparent, so it fades in
					// again from nothing.
					if (Brush.NonVisible)
					{
						Brush.NonVisible = false;
						Brush.Color = Color.Transparent;
					}
					Brush.Color = Color.Lerp(Brush.Color, Color.Black, 0.1f);
					if (Brush.Color.A < 255)
						Brush.Color.A += 1;
				}

				if (C.State == CharacterState.DEAD)
				{
					// Once RemoveTime is set, every unbroken light source with a breakable body is
					// broken. Respawn is switched off on every game object, so the room stays
					// dark.
					if (C.RemoveTime != 0)
					{
						foreach (var go in C.Engine.GameObjectsList)
						{
							if (go.LightRange != 0)
							{
								if (!go.Broken)
								{
									if (go.BreakableBody != null)
										OFunc.BreakableBodyBreak(go);
								}
							}
							go.Respawn = false;
						}
					}
					return;
				}

				/////on ground
				if (C.FocusCharacterDistance.Length() < 20)
				{
					// Inside 20 units Apollo stays grounded with no flight potion while the ground
					// timer runs, or while the focused character has under 20 health.
					if (OnGroundTime > C.Engine.Time ||
						(C.FocusCharacter != null && C.FocusCharacter.Health < 20))
					{
						C.CurrentCodeSetPotions = PotionType.NONE;
						return;
					}
				}
				// Falling below the next threshold starts a 10-second ground phase. For example,
				// at 70% health against the starting 75 it grounds and the next threshold becomes
				// 55.
				if (C.FocusCharacterDistance.Length() < 20 && C.Health / C.Class.Health * 100 < NextOnGround)
				{
					OnGroundTime = C.Engine.Time + 10;
					NextOnGround -= 20;
					C.SelfTriggered.Add("ApolloOnGround");
					return;
				}

				// The FLY potion is only set after every grounded early return has been passed.
				C.CurrentCodeSetPotions = PotionType.FLY;
				////transport
				if (C.LastHit > C.Engine.Time - 1 && C.Health / C.Class.Health * 100 < NextHealthTransport && NextTransport < C.Engine.Time)
				{
					// Each waypoint in list order gets a 10% chance, and the first success is
					// used. If none succeeds, nothing happens and the next call tries again while
					// the conditions hold.
					foreach (var waypoint in C.Engine.WaypointList)
					{
						if (MiscFunc.RandomBetween(0, 1) < 0.1f)
						{
							Particles.divine_gateopen.Trigger(C.Body.Position, C.ID);
							C.Engine.PlaySound("spawn", C);
							(C.Engine as QuasatiaGame).AddTempLight(50, C.Body.Position, null);
							C.Body.Position = waypoint.StartPosition;
							C.NextWaypointSearch = 0;
							C.LastFire = 0;
							NextTransport = Ent.Engine.Time + 10;
							NextHealthTransport -= 13;
							break;
						}
					}
				}
			}

			/// <summary>
			/// Entering the attack in the Apollo level removes the party sound entity before the
			/// base trigger handling runs.
			/// </summary>
			public override void Trigger(Engine Engine, string Trigger)
			{
				if (Trigger == "Apollo-Attacking" && Engine.Levelname == "Apollo")
				{
					SoundEffectEnt S = Engine.EntityByTagOrID("PartySounds") as SoundEffectEnt;
					Engine.RemoveEntity(S);
				}
				base.Trigger(Engine, Trigger);
			}

			public override void Update(Engine Engine)
			{
				// This is set on every frame while "Apollo-Attacking" is triggered, in any level
				// of the section.
				if (Engine.IsTriggered("Apollo-Attacking"))
					Engine.Cutscene = true;

				if (Engine.Levelname == "Apollo")
				{
					if (ApolloCutscene_Disabled)
						return;
					if (Engine.IsTriggered("apollo-cutscene"))
					{
						Character Apollo = Engine.EntityByTagOrID("apollo1") as Character;
						// The first frame with the trigger sets the end time 6 seconds ahead.
						// Until then the camera follows "apollo1" at speed 12 and zoom 1 times the
						// screen scale.
						if (ApolloCutscene_EnabledTime == 0)
							ApolloCutscene_EnabledTime = Engine.Time + 6;

						if (ApolloCutscene_EnabledTime > Engine.Time)
						{
							if (Apollo != null)
								Engine.Camera.TrackingPosition = Apollo.Position;
							Engine.Camera.Speed = 12;
							Engine.Cutscene = true;
							Engine.Camera.TargetZoom = 1 * Engine.ScreenManager.ScreenScale;
						}
						else
						{
							Engine.Cutscene = false;
							// After the cutscene ends this flag makes every later frame return
							// early from the Apollo level branch.
							ApolloCutscene_Disabled = true;
						}
						return;
					}
				}
				else if (Engine.Levelname == "Apollo-garden")
				{
					Character Daphne = Engine.CharacterByClassTag("daphne");
					// Above 90% of max health, Daphne's Triggered string is added as a level
					// trigger, once.
					if (Daphne.Health > Daphne.MaxHealth * 0.9f)
					{
						if (!Engine.IsTriggered(Daphne.Triggered))
							Engine.AddLevelTrigger(Daphne.Triggered);
					}
					if (Engine.IsTriggered("DaphneWatered"))
					{
						// After watering, every guard is sent to "ExitDoor" and queued for removal
						// once off screen. This repeats each frame while the trigger holds.
						foreach (var ch in Engine.CharacterList)
						{
							if (ch.Classname.Contains("guard"))
							{
								ch.AIState = AIState.GOTO;
								ch.GoToOverride = "ExitDoor";
								ch.OffScreenRemove = true;
								ch.Engine.OffScreenRemoveEntities.Add(ch);
							}
						}
					}
				}
				else if (Engine.Levelname == "Apollo-stables")
				{
					try
					{
						if (!Engine.IsTriggered("SolarSteeds"))
						{
							// "SolarSteeds" is added once all four horse triggers are set.
							if (Engine.IsTriggered("horse1") && Engine.IsTriggered("horse2") && Engine.IsTriggered("horse3") && Engine.IsTriggered("horse4"))
								Engine.AddLevelTrigger("SolarSteeds");
						}
						if (Engine.IsTriggered("horse1"))
						{
							Entity horse = Engine.EntityByTagOrID("h1");
							if (horse != null)
							{
								// For each freed horse the rope joint's breakpoint is set to 1,
								// "Unchained" is added to its self triggers, and its tag is
								// cleared, so later lookups by that tag no longer find it.
								horse.Ropes[0].RopeJoints[0].Breakpoint = 1;
								(horse as Character).SelfTriggered.Add("Unchained");
								horse.Tag = "";
							}
						}
						if (Engine.IsTriggered("horse2"))
						{
							Entity horse = Engine.EntityByTagOrID("h2");
							if (horse != null)
							{
								horse.Ropes[0].RopeJoints[0].Breakpoint = 1;
								(horse as Character).SelfTriggered.Add("Unchained");
								horse.Tag = "";
							}
						}
						if (Engine.IsTriggered("horse3"))
						{
							Entity horse = Engine.EntityByTagOrID("h3");
							if (horse != null)
							{
								horse.Ropes[0].RopeJoints[0].Breakpoint = 1;
								(horse as Character).SelfTriggered.Add("Unchained");
								horse.Tag = "";
							}
						}
						if (Engine.IsTriggered("horse4"))
						{
							Entity horse = Engine.EntityByTagOrID("h4");
							if (horse != null)
							{
								horse.Ropes[0].RopeJoints[0].Breakpoint = 1;
								(horse as Character).SelfTriggered.Add("Unchained");
								horse.Tag = "";
							}
						}
					}
					catch
					{
						// Any exception in the stable block, such as a horse with no ropes, adds
						// "SolarSteeds" directly.
						if (!Engine.IsTriggered("SolarSteeds"))
							Engine.AddLevelTrigger("SolarSteeds");
					}
				}
			}
		}
	}
}
