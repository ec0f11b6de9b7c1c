/*
 * Job 4 (the prompt), job 5 (opening), job 14 (closing) and job 15 (the game's input held back).
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace SwapStation.Tests
{
    /// <summary>
    /// Each test asserts what a player sees and which game keys get through around the station,
    /// working only through scripted steps, clicks and the game's own singletons.
    /// </summary>
    public class InputTests : HostTest
    {
        /// <summary>
        /// The prompt is matched as one whole text, so any change to its wording or its double
        /// space after the key label must be made here too.
        /// </summary>
        const string Prompt = "[E]  SWAP STATION | Reassign the team's upgrades";

        [Fact]
        public void Aiming_at_the_terminal_shows_the_prompt()
        {
            // The prompt appears only after "look"; the rest of the test checks two things that
            // hide it: an active chat and a camera turned away.
            Start("wait 2", "look", "wait 0.1");
            Assert.Contains(Prompt, Texts);

            ChatManager.instance.chatActive = true;
            Run("wait 0.1");
            Assert.DoesNotContain(Prompt, Texts);
            // Chat is switched off again so that the camera check that follows tests the facing
            // alone.
            ChatManager.instance.chatActive = false;

            var cam = GameDirector.instance.MainCamera.transform;
            // The position is kept and the view is turned to the opposite direction, which points
            // it away from the terminal.
            cam.SetPositionAndRotation(cam.position, Quaternion.LookRotation(-cam.forward));
            Run("wait 0.1");
            Assert.DoesNotContain(Prompt, Texts);
        }

        [Fact]
        public void Interact_opens_only_while_aiming()
        {
            // E is pressed before aiming and must leave the table shut; the same key opens it only
            // after "look".
            Start("wait 2", "press e", "wait 0.1");
            Assert.False(StationUI.IsOpen);
            Run("look", "press e");
            Assert.True(StationUI.IsOpen);
            Assert.True(Shows("HOST"));
        }

        [Fact]
        public void The_open_key_opens_from_anywhere_in_the_lobby()
        {
            // The setting is written before Start so it is read at load; F5 then opens the table
            // without any aiming step.
            Config("[Controls]", "OpenKey = F5");
            Start("wait 2", "press f5");
            Assert.True(StationUI.IsOpen);
        }

        [Fact]
        public void Escape_closes_at_once_and_interact_after_a_quarter_second()
        {
            Open();
            Run("press escape");
            Assert.False(StationUI.IsOpen);

            // The second E lands in the same step, within a quarter second of opening, so the
            // table must stay open; after waiting 0.3 s, E closes it.
            Run("wait 0.4", "press e", "press e");
            Assert.True(StationUI.IsOpen);
            Run("wait 0.3", "press e");
            Assert.False(StationUI.IsOpen);

            // Opened again and left 0.3 s, the table must also close through its X button.
            Run("wait 0.4", "press e", "wait 0.3");
            Click(Where("X"));
            Assert.False(StationUI.IsOpen);
        }

        [Fact]
        public void The_games_keys_are_held_back_while_open_and_briefly_after()
        {
            Open();
            // All three timers must be running while the table is open; they are what keep the
            // cursor free and movement and aiming still.
            Assert.True(CursorManager.instance.unlockTimer > 0f && InputManager.instance.disableMovementTimer > 0f && InputManager.instance.disableAimingTimer > 0f);
            var grab = Mouse.current.leftButton;
            grab.isPressed = true;
            // With the left button held, the grab key reads neither as a new press nor as held.
            Assert.False(InputManager.instance.KeyDown(InputKey.Grab));
            Assert.False(InputManager.instance.KeyHold(InputKey.Grab));
            grab.isPressed = false;

            // 0.2 s after Escape the grab is still held back, and 0.2 s later it gets through. So
            // the hold-back ends somewhere between the two checks.
            Run("press escape", "wait 0.2");
            grab.isPressed = true;
            Assert.False(InputManager.instance.KeyDown(InputKey.Grab));
            grab.isPressed = false;
            Run("wait 0.2");
            grab.isPressed = true;
            Assert.True(InputManager.instance.KeyDown(InputKey.Grab));
            grab.isPressed = false;
        }
    }
}
