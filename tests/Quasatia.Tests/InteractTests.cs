/*
 * Checks which interaction the player gets for each kind of entity in focus. A level holds a
 * talking character, a sealed door, a locked door, a plain door, a lit fountain and a switch at
 * separate x positions. DrawInteract is called on each in turn, and the player's InteractType is
 * recorded right after each call. The recorded values must match the entity's kind and state.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Quasatia.Play;
using Xunit;

namespace Quasatia.Tests
{
    /// <summary>
    /// Kept out of parallel runs with the other tests sharing TestGame.Shared.
    /// </summary>
    [Collection("Game")]
    public class InteractTests
    {
        /// <summary>
        /// Registers a one-by-two class under the classfile, overwriting any earlier entry, and
        /// tags the object with the classfile so EntityByTagOrID can find it by that name.
        /// </summary>
        private static GameObject Thing(string classfile, GameObjectType type, float x)
        {
            Classes.GameObjectClasses[classfile] = new GameObjectClass { Type = type, Width = 1, Height = 2 };
            return new GameObject { Classfile = classfile, Tag = classfile, Position = new Vector2(x, 0) };
        }

        [Fact]
        public void TheInteractionIsChosenByWhatIsFocused()
        {
            TestGame.NewDataFolder();
            Classes.CharacterClasses["test-talker"] = new CharacterClass
            {
                Health = 10,
                DialogType = new DialogType { Dialog = "conversations/zeus/zeus-level", OtherCharacterIDs = new List<string>() },
            };
            GameObject sealedDoor = Thing("test-door", GameObjectType.DOOR, 2);
            sealedDoor.Sealed = true;
            // Both doors use the "test-door" class, so this one gets its own tag, leaving the
            // "test-door" tag to the sealed door.
            GameObject lockedDoor = Thing("test-door", GameObjectType.DOOR, 3);
            lockedDoor.Tag = "locked";
            lockedDoor.Locked = true;
            GameObject fountain = Thing("test-fountain", GameObjectType.FOUNTAIN, 4);
            fountain.On = true;
            LevelTests.WriteLevel("test-focus", LevelTests.Hero(0), new Character { Classname = "test-talker", Tag = "talker", Height = 2, Position = new Vector2(1, 0) },
                sealedDoor, lockedDoor, Thing("test-plain-door", GameObjectType.DOOR, 5), fountain, Thing("test-switch", GameObjectType.SWITCH, 6));
            TestGame game = TestGame.Shared;
            QuasatiaGame level = LevelTests.StartLevel(game, "test-focus", null);
            Dictionary<string, InteractType> chosen = new Dictionary<string, InteractType>();

            game.Run(() =>
            {
                // DrawInteract draws, so the calls sit between Begin and End of the level's sprite
                // batch.
                level.Spritebatch.Begin();
                foreach (string tag in new[] { "talker", "test-door", "locked", "test-plain-door", "test-fountain", "test-switch" })
                {
                    level.DrawInteract(level.EntityByTagOrID(tag), 1, level.Player);
                    // Each call overwrites the player's InteractType, so it is read right after
                    // drawing that entity.
                    chosen[tag] = level.Player.InteractType;
                }
                level.Spritebatch.End();
            });

            Assert.Equal(InteractType.TALK, chosen["talker"]);
            Assert.Equal(InteractType.DOOR_SEALED, chosen["test-door"]);
            Assert.Equal(InteractType.DOOR_LOCKED, chosen["locked"]);
            Assert.Equal(InteractType.DOOR, chosen["test-plain-door"]);
            Assert.Equal(InteractType.FOUNTAIN, chosen["test-fountain"]);
            Assert.Equal(InteractType.SWITCH, chosen["test-switch"]);
        }
    }
}
