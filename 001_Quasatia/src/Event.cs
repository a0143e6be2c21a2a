using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Quasatia;

namespace Quasatia
{
    // this is used to add potentially arbitrary code and conditions that run when a trigger is activated (from PlayerActionManager)
    [Serializable]
    public class Event
    {
        /// <summary>
        /// Trigger flag conditions are plain strings. When the element is missing from the XML they
        /// stay null, so code reading them has to allow for null.
        /// </summary>
        public string IsTriggered;
        public string IsNotTriggered;
        public string TriggerToRun;
        /// <summary>
        /// Events nest through DeveloperModeEvent and SecondEvent. XmlSerializer throws on a
        /// circular reference, so the nesting has to stay a tree, and an event can never point back
        /// to itself or to an event that contains it.
        /// </summary>
        public Event DeveloperModeEvent; // if Settings.DeveloperMode is true this event will run

        // ---- Music related

        public String TriggeredMusic;

        /// <summary>
        /// Bool fields default to false, so a music flag left out of the XML keeps that behaviour
        /// off.
        /// </summary>
        public bool TriggeredMusicKeepOnReturn;

        public bool RemoveTriggeredMusic;

        public bool IntenseCombatMusic;

        public bool RemoveIntenseCombatMusic;

        /// <summary>
        /// Left out of the XML this is 0, like every other double in this class without an
        /// initializer.
        /// </summary>
        public double CombatMusicTime; // the time the tracker will keep the combat functions running after losing the enemy

        public String PlaySound;

        public String PlayCharacterSound;

        // Events can be add to other event simply for easier managment

        public Event SecondEvent;

        /// <summary>
        /// AddTrigger, AddWorldTrigger and AddSelfTrigger are single strings, unlike the
        /// List&lt;String&gt; fields further down, so each is stored as one XML element.
        /// </summary>
        public String AddTrigger;

        public String AddWorldTrigger;

        public String AddSelfTrigger;

        public String SetCustomAnimation; // this will edit the character locally and change animation

        /// <summary>
        /// Delay, SlowMoTime and VictoryMusicTime have no initializer and read as 0 when the XML
        /// does not set them.
        /// </summary>
        public double Delay;

        public double SlowMoTime;

        public double VictoryMusicTime;

        // -- Character and Object modifications

        public String ConsoleCommand; // this is specifically meant for use with CommandInterpreter

        public String ConsoleMessage; // simple message for debugging this will display when the event is run

        public double ConsoleMessageDisplayTime;

        public String ConsoleMessageObjectiveText;

        public String ConsoleMessageObjectiveTextRemoveTrigger;

        public String MessageBoxMessage; // this will stop the game and create a message box

        public String MessageBoxMessage_ObjectClass; // will pop up message box with message for objectclass in level.

        public bool SaveGame; // save player stats

        /// <summary>
        /// The three TurnOff*Triggers fields are single strings, while the object lists below are
        /// List&lt;String&gt;; the two groups are written differently in the XML.
        /// </summary>
        public String TurnOffTriggers; // this will turn off triggers

        public String TurnOffWorldTriggers;

        public String TurnOffSelfTriggers; // will remove given triggers from the character that triggered the current event

        /// <summary>
        /// None of the list fields has an initializer. XmlSerializer creates a list only when its
        /// element is present, so any of these can be null on a loaded event and needs a null check
        /// before it is iterated.
        /// </summary>
        public List<String> Seal; // Seal vault doors

        public List<String> UnSeal; // UnSelal vault doors

        public List<String> TurnOn; // Turns on characters, doors or lights with matching classfile/id

        public List<String> TurnOff; // Turn off characters, doors or lights with matching classfile/id

        public List<String> Remove; // Removes characters with maching classfile/id

        public List<String> Disable; // Removes objects with matching classfile/id

        public List<String> Kill; // Kill an object with this type of method, used often for doors

        public List<String> OpenLevels; // Opens the specific levels for the player after this event

        public bool RemoveOtherClassCharacters; // clean up scene, removing non matching character classes
    }

    // ==================================== Types ===================================================

    // used to add random sounds and messages based on a states

    [Serializable]
    public class GestureType // used for AI gestures such as talking and expressions 
    {
        /// <summary>
        /// Every field is public, so XmlSerializer writes and reads it. A field with an initializer
        /// keeps that value when its element is missing from the XML.
        /// </summary>
        public CharacterState State; // the standing of this character
        public AIState AIState; // the current AI state this character is in
        public AIState StartingAIState; // starting con
        public string IsTriggered; // triggered flags
        public string IsNotTriggered;

        // --- Gesture use requirments

        public float MinFocusDistance;
        public bool BeforeDialog;
        public AIType OnAITypeFocus; //is this zone only going to work for the player AI Type? or anyone
        public bool FocusOnGoal;
        public int MaxAmount = 0; // the maxamount of times this gestures can be used by this character, 0 is infinite
        public bool ForceUse;
        public int UseClass; // used to control animation classes when there are big diffrences
        public float MinHelpDistance;
        public double GlobalMinTime; // global min time between all gestures, mean to world talking a lot
        public bool ConstantUse;
        public bool NoWeapon; // weaponless cast
        public bool OnlyIfNoDialog;

        public bool InHostileZone;
        public bool InThreatenZone;

        // Local for individual gesture time, use NextGesture for the gesture callback, and NextGestureRandom for randomness

        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        public double GlobalNextUse = 0.0d;

        /// <summary>
        /// GlobalNextUse above is skipped by both binary and XML serialization, so a loaded gesture
        /// always starts it at 0.0 with no earlier timing carried over.
        /// </summary>
        public string Animation;
        public string Text;

        /// <summary>
        /// Defaults when the XML leaves them out: NextGesture 5, NextGestureRandom 0, Probability
        /// 1.0.
        /// </summary>
        public double NextGesture = 5.0d;
        public double NextGestureRandom;
        public double Probability = 1.0d;

        public string Sound;
        public bool CharacterSound;
        /// <summary>
        /// VoiceType starts at -1 rather than 0, so 0 stays a distinct value that has to be set on
        /// purpose.
        /// </summary>
        public int VoiceType = -1;
        public bool DialogSound = true;
        public bool SoundThroughWalls;
        public float SoundDistance = 30.0f;

        public bool Stationary;

        public Vector2 LookDirection;
    }

    /// <summary>
    /// [Serializable] only affects binary serialization. XmlSerializer ignores it and writes all
    /// public fields whether or not the attribute is there.
    /// </summary>
    [Serializable]
    public class DialogType // this is basically a AIPointPlayerAction with extra stuff for dialogs created by DialogueSystemSample
    {
        // ---- AI STATES

        public AIType AIType = AIType.PLAYER; // the type of AI this dialog is for
        public CharacterState State; // the standing of this character
        public AIState AIState; // the AI state that is while dialog is active
        public CharacterState FocusState; // the standing of the focusing character
        public string IsTriggered; // triggered flags
        public string IsNotTriggered;

        // ---- DIALOG REQUIREMENTS

        public float FocusMaxHealthPercent; // the maximum health of the focused target to use this dialog
        /// <summary>
        /// FocusMinHealthPercent and MinHealthPercent are initialized to 0. The Max pair has no
        /// initializer, so it is also 0 unless the XML sets it.
        /// </summary>
        public float FocusMinHealthPercent = 0.0f; // the minimum health of the focused target to use this dialog
        public float MinHealthPercent = 0.0f; // the minimum health of this character to use this dialog
        public float MaxHealthPercent; // the maximum health of this character to use this dialog
        /// <summary>
        /// MaxAmount and MaxAmount2 read as 0 unless set. MinAmount and MinAmount2 are initialized
        /// to 0 explicitly, which is the same value.
        /// </summary>
        public int MaxAmount; // maximum amount of characters in the world that can use this dialog
        public int MinAmount = 0; // minimum amount of characters in the world that can use this dialog
        public int MaxAmount2; // Maximum amount of characters in the world required to be in a passive state before using this dialog.
        public int MinAmount2 = 0; // Minimum amount of characters in the world required to be in a passive state before using this dialog.
        public bool HasBuyItems; // require buy items
        public float HasCoins; // minimum coins needed that the player have on them
        public int UseClass; // used to control animation classes when there are big diffrences
        public bool NoAttackers; // only use this dialog if this characters isn't under attacked by anyone
        public bool AllowDuringUseItem; // fixes some stuff with items
        public bool GuardStop; // stop guards on route
        public float FocusXPosition; // will move the focus depending on X angle difference
        /// <summary>
        /// Only the Dialog name is stored in the XML. This field is skipped, so after loading it is
        /// null until something assigns it.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public DialoguePipeline.Dialogue DialogFile;
        public bool ShowCoins; // will show the players amount of coins in the dialog
        public bool NoAnimations; // This will skip new dialog animations
        public bool CutScene; // puts the screen in cutscene mode while the dialog is going on
        public string Dialog; // dialog reference
        public AIState AfterDialogAIState; // the state the AI will go after this dialog has ended
        public AIState ForceAIState; // AI state to return after dialog if it looses track on goal etc.
        public bool ForceConversation; // will keep the focus on the first speaker
        public string StartingBranch; // Needed for tracking remebered dialogs and resetting function to correct dialog start.
        public bool RandomBranch; // Will force the usege of the Starting Branch on this dialog everytime
        /// <summary>
        /// BeforeDialogEvent and AfterDialogEvent are written inline as whole Event trees.
        /// XmlSerializer does not keep shared references, so one Event instance used by two dialogs
        /// is written twice and loads back as two separate copies.
        /// </summary>
        public Event BeforeDialogEvent; // special events to run before a dialog sequence
        public Event AfterDialogEvent; // special events to run after the dialog sequence has finished
        public bool NoWeapon; // cast without a weapon will be used during dialog
        public bool NoFocus; // Prevents focus on other characters if not viped out.
        public bool AllowOtherMovement;
        public bool AllowSelfMovement;

        // ---- DIALOG GESTURES ADD ONS

        public double EndDelay = 0.0f; // This will stop NPCs from using a new gesture after a really gesture
        public bool PlayerCombat;
        public bool Stationary; // instant stop all movement
        public string AfterDialogIdle; // special idles to be placed after dialog is over
        public string InDialogIdle; // special idles for this character on this dialog
        public string PlayerProneUnlessTriggered; // keeps the player prone unless this trigger is set after dialog
        public bool AlwaysCombat; // keep zone markers as combat

        //Animation for companion... quick implementation for the sale.
        public bool FullbodyAnimations;

        //Dialog will not play unless AddRemoveCoins < 0
        public bool NeededItems;
        public bool FocusCameraOnSpeaker;

        //A list of IDs of other characters to activate when this conversation begins.
        public List<string> OtherCharacterIDs;

        //Less than two or so will make the NPC pausy.
        public double GlobalBranchMin = 10.0f;
        public float ForceDistance = 20.0f; // if a character gets this close it will force this dialogue
        /// <summary>
        /// Same -1 default as GestureType.VoiceType, keeping 0 distinct from "not set".
        /// </summary>
        public int VoiceType = -1; // special infinite repeat sounds

        //Default hold time between gestures
        public double NextGestureAfter = 2.0f;
    }

    [Serializable]
    public class CharacterAction // defines a potential gameplay action based on conditions that depends on character AI state, whether a target is in use, etc.
    {
        // --- SPECIAL NAME
        public string Name;

        // ---- USER

        public AIType AIType; // type of AI to use this action
        public CharacterState FocusState; // the state of the focused character
        public AIState FocusAIState; // the state of the intrigant the owning character is focusing on
        public string ClassfileContains; // Only use classes containing these strings in their name
        public AIState isAIState; // only use if the focused item is in this state
        public AIState notAIState; // do not use if the focused item is in this state
        public string IsTriggered; // triggered flags
        public string IsNotTriggered;
        public string FocusSelfTriggered; // focus will only count if the has triggered this action on itself
        public bool BeforeDialog; // this action shoud run before dialog effects if in the same updateloop.
        /// <summary>
        /// With the defaults a target is picked up within 20 and only lost beyond 30. Keep
        /// FocusLostDistance at or above FocusDistance, or a target found near the edge would
        /// already be past the lost distance.
        /// </summary>
        public float FocusDistance = 20.0f; // how far a character will start focusing
        public float FocusLostDistance = 30.0f; // how far the focused enemy can be before losing track
        public double OnInteractTime = 0.0d; // this action should remove a focused object after some time
        public bool IgnoreLOS; // no line of sight required to focus when firing
        public bool IgnoreWallsToFirstFind; // Don't use line of sight till enemy has been focused for first time
        public bool IgnoreWallsAfterFound; // opposite of the last one, but only after the has focused the enemies once
        public bool IgnoreWalls; // no walls will block view or shooting.
        /// <summary>
        /// Infinity means no limit, since every finite distance compares below it. XmlSerializer
        /// writes this value as INF, and a missing element keeps the infinite default.
        /// </summary>
        public float MaxHearingDistance = float.PositiveInfinity; // max distance between enemy and this charater before we stop hearing things
        public float AttackMaxDistance = float.PositiveInfinity;
        public bool IsAttacker; // the owner will only focus or attack attackers
        public bool NoAttackers; // only run this event if the character is not attacked by anyone
        public bool HasAttackers; // only run this event if the characters is attacked by someone or if we see the attacker
        public bool IsLockPicking; // this will focus opened locks that are being picked by other characters
        public bool IsDestroyingObjects; // this action will focus on characters that destroy this characther's goals
        public bool IsCharging;
        public bool IgnorePotions;
        public bool NotInWater;
        /// <summary>
        /// PlayerRange packs two floats into a Vector2 and is (0, 0) unless set.
        /// </summary>
        public Vector2 PlayerRange; // player distance range we need be within to use this action.
        public float MinHealthPercent; // the minimum health of this character to use this action
        public float MaxHealthPercent; // the maximum health of this character to use this action
        public float MaxFocusHealthPercent; // the maximum health of the focused character to use this action
        public float MinFocusHealthPercent; // the minimum health of the focused character to use this action
        public bool AttackingOwner; // the AI will not look for other enemies than the attacking enemy
        public bool Special_CocytusShadesFromBack;
        public bool HasBuyItems;
        public bool AllowInCutscene;
        public float FirstFocusMaxSpeed; // Stop NPC from running at this time with a first seen character.
        public bool NotAfterGesture; // This ability will not create anygestures if their are any
        public int MaxGestures;

        // ---- Action Requirements

        public float FollowRunDistance = 40.0f; // how close will the character start running in follow state?
        public float FollowMinDistance = 10.0f; // how close will the character stop following?
        public float FollowStopRandomTime = 3.0f; // maximum random time that the NPC should stop following just to add variation...
        public bool FollowOwnerHealing; // overrides several ai events just to satisfy follow owner healing state.

        // ---- Timing

        public float MinDistance; // This is the required focus distance to start firing at a focus target.
        /// <summary>
        /// 1 is the neutral value for a multiplier. For example, 1.5 would scale a base value of 20
        /// to 30.
        /// </summary>
        public float DamageMulitply = 1f; // this will multiply the NPC actions... usefull for bosses or mind controled characters
        public float PlayerFriendDamageMultiply = 1f; // this will multiply the NPC actions when affecting playerfriends... it will do nothing if DamageMulitplyis higher then 1.
        public float AIMeleeThrowProb = 1f;

        public MusicType MusicType; // define which type of music to use with this action
        public bool SameState; // focus target must be in the same focus state as the current dialog
        public float LastPreviousAttack; // cycle through the player attacks, this will see the any player attacks that has happened the last time this amount of seconds

        public bool InHostileZone;
        public bool InThreatenZone;

        public bool FocusInWater;
        public bool NotForSpawned;
        public PotionType NeededPotion; // if set only use the items with this needed potions, if not in the inventory it will equip anyway.
        public bool IgnoreHearing; // will only work on events that focus on hear

        // ---- EVENT
        public string AnimationClass; // sometimes a new animation class is required... for exmaple when used in the burning state
        public CharacterState OnFocusState; // only do the event during this state
        public AIState OnFocusAIState; // only do the event during this state
        public AIState OnFocusAIStateIgnore; // ignore this ai state when in focus mode be careful not to block up the ai system as several AI states will run when they are set off... an example would be the Follow state.
        public AIState OnLost; // go into this mode when ever a focus target has been lost, this is a quick way doing old farshoot
        public WeaponAIType WeaponAIType; // only select weapons that match this type
        public double DelayOnFirstSight; // this is the delay on first sight before doing the actions in this event
        public double OffDelay; // this is the delay that this event has to wait before running again if already ran before

        // ---- Callbacks

        public Event RunEvent;

        // ---- How this AI state will affect facing directions etc.

        public bool Focus; // will make this character focus on the "goal" owned by the pathfinding system
        public bool NoLookAt; // the character will not look at the focus target at all
        public bool Help; // move towards a different character with the same classfile
        public bool Attack; // just fire weapon towards the focused character
        public bool Scared; // get scared by target fire or in combat, the character focused will run from enemies in this state
        public bool ShareScared; // plaform class windows will share the scared focus to their windows
        public bool NoGestures; // prevents gestures
        public bool NoRetreating; // will not move away in dialogues once a charactery has focused on the speaker
        public bool ResetGesturesOnNewFocus; // reset the gesture AI when ever a new target is focused
        public bool WalkTo; // the AI will slowly close in on the target character
        public bool NoJumping; // don't do any jumping AI in this event
        public bool Stationary; // stand still

        public bool AutoGivePostion; // If equipped when in dialog a NPC will stop and give his position during dialog.
        public float ThreatenMinDistance; // If this is set and we are too close to our focused target we will onlt back up until this distance.
        public bool PerfectAim; // perfect aim when firing at a focused enemy
        public bool AllowFriendlyFire; // targets with the same AI type and head will be used as a focus.
        public bool WanderNeverStop;
        public bool IsCombatMode;
        public bool NoCombatMode;
        public bool NoAttackJump;
    }

    /// <summary>
    /// RunEvent and EventOnGoToHit are inline Event trees, so the same no-cycle rule applies to
    /// them as in Event.
    /// </summary>
    [Serializable]
    public class StateBehavoir // bit simpler version of ActionType, just used for AI states that always will be applied to the character depending on its state.
    {
        // ---- STATE

        public AIState AIState; // if current AI state is this
        public AIState notAIState; // if the current AI state isn't this
        public string IsTriggered; // triggered flags
        public string IsNotTriggered;
        public float MinHealthPercent; // the minimum health of this character to use this action
        public float MaxHealthPercent; // the maximum health of this character to use this action
        public float GoToObjectMinDistance; // how close should we get to go to objects
        public Vector2 PlayerRange; // player distance range we need be within to use this action.
        public Vector2 PlayerRangeOff; // If outside leave this state
        public string TorsoAnimation; // set a special animation when in this state
        public string AnimationClass; // sometimes a special animation class is required to look good on a special state
        public AIState ForceAIState; // this will do a state change after this AI behavoir if its the current state.
        public bool OffScreenRemove; // this character will be removed if not within camera range

        // ----

        public Event RunEvent;

        public string GoToObjectID;
        /// <summary>
        /// GoToStopDistance is the only field in this class with a non-default initializer. Left
        /// out of the XML it stays 5.
        /// </summary>
        public float GoToStopDistance = 5.0f;
        public bool GoTo_SprintToStayAhead;
        public Vector2 GoToHitLookDirection;
        public bool RemoveOnGoToHit;
        public bool RemoveOnGoToHit_DoorRemoveSound;
        public Event EventOnGoToHit;
        public bool ForceWalk; // forces the characters to wakl without running
        public bool Stationary; // stand still

        public bool IsCombatMode; // if npc has any intense combat firing, it will remain in special playlist.
        public bool NoCombatMode; // will not play combat music.
    }

    [Serializable]
    public class ItemBuy // This object is to be created on the level objectclass, the shop will load each objectclass and create a menu
    {
        public string Classfile;
        public int Amount;
        public float Strength = 1.0f; // just adding just in case there is ever are buy for a hit objectclass... will spawn with specific strength
        public bool Recipe;

        /// <summary>
        /// Copies every field of the given ItemBuy into this instance. A field added to ItemBuy has
        /// to be added here too, or the copy keeps its own old value. A null argument throws
        /// NullReferenceException at the first access.
        /// </summary>
        public void Clone(ItemBuy Clone)
        {
            Classfile = Clone.Classfile;
            Amount = Clone.Amount;
            Strength = Clone.Strength;
            Recipe = Clone.Recipe;
        }
    }
}
