/*
 * Handles each frame's gamepad and keyboard input for the player's ship, and advances the player,
 * the models that follow it, its collision warning and its bomb blast during play. HandleInput
 * turns stick directions into Player rotations and eased camera offsets. It turns new presses into
 * bombs, combos and continues, and held fire into Player.FireSetUp and FireShot calls, starting
 * and stopping the matching sound cues. UpdatePlayer moves the player, copies its pose onto the
 * avatar dummy, jet and alert models, and steps the player and bomb state machines. SatellitesSet
 * and SatelliteSetUp fill the shared satelliteData array, where killer satellites take the low
 * slots. Rising-edge tests compare this frame's input with prevGamePadState and prevKeyboardState,
 * which HandleInput overwrites only at its end.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BloomPostprocess;
using Microsoft.Xna.Framework.GamerServices;
using CustomAnimation = CustomAvatarAnimation;

namespace AvatarOrbitroid
{
    internal partial class GameplayScreen : GameScreen
    {
        #region Fields


        #endregion

        #region Update and Draw
        /// <summary>
        /// Runs once per frame while this screen takes input, and returns at once while content is
        /// still loading. The steps run in this order: pause check, vibration decay, steering, bomb
        /// and combo presses, firing and its sounds, camera easing, continue handling, and last the
        /// saving of the previous input states that the edge tests depend on.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            if (loadingContent)
                return;

            // Look up inputs for the active player profile.
            int player = (int)ScreenManager.playerIndex;

            GamePadState gamePadState = input.CurrentGamePadStates[player];

            // The game pauses either if the user presses the pause button, or if
            // they unplug the active gamepad. This requires us to keep track of
            // whether a gamepad was ever plugged in, because we don't want to pause
            // on PC if they are playing with a keyboard and have no gamepad at all!
            bool gamePadDisconnected = !gamePadState.IsConnected &&
                                        input.GamePadWasConnected[player];

            // Pausing is held back while the overall fade runs, during a level-complete sequence
            // (endLevelState not zero), and in the continue and game over states. When it does
            // pause, the overall fade stops drawing, the pause menu is pushed for the same player,
            // and ResetVibration is called for that pad.
            if (!ScreenManager.fadeInOutOverall.Active && // Not show Pause Screen if Game is fade out
                endLevelState == 0 && // Not show Pause Screen for Level Complete
                GameState != eGameState.Continue && GameState != eGameState.GameOver &&
                (input.IsPauseGame(ScreenManager.playerIndex) || gamePadDisconnected))
            {
                ScreenManager.fadeInOutOverall.DrawingEnabled = false;
                ScreenManager.AddScreen(new PauseMenuScreen(), ScreenManager.playerIndex);
                ResetVibration(ScreenManager.playerIndex);
            }

            // Input - current and tracking - for buttons and hat on either gamepad or keyboard
            currGamePadState = GamePad.GetState((PlayerIndex)player);
            // Both current states are read straight from the devices. The rising-edge tests below
            // pair them with prevGamePadState and prevKeyboardState, not with InputState's own
            // history.
            currKeyboardState = Keyboard.GetState();
            // Continue
            if (GameState == eGameState.Continue)
            {
                // A new press of Escape or Start skips the rest of the continue countdown by
                // setting timerContinueCountDown to zero. A timer already at zero or below is left
                // as it is.
                if ((currKeyboardState.IsKeyDown(Keys.Escape) && prevKeyboardState.IsKeyUp(Keys.Escape)) 
                    || (currGamePadState.IsButtonDown(Buttons.Start) && prevGamePadState.IsButtonUp(Buttons.Start)))
                {
                    if (timerContinueCountDown > TimeSpan.FromSeconds(0))
                        timerContinueCountDown = TimeSpan.FromSeconds(0);
                }
            }

            // Vibration Timer
            float ms = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            // While vibration is on, the motor strengths are sent again every frame and then drop
            // by 0.001 per elapsed millisecond, so a motor started at 0.5 fades in about half a
            // second. Once both round to 0.0 at one decimal place (below about 0.05),
            // ResetVibration ends the effect.
            if (padVibration)
            {
                GamePad.SetVibration((PlayerIndex)player, padVibrationLeftMotor, padVibrationRightMotor);
                if (Math.Round(padVibrationLeftMotor,1) <= 0 && Math.Round(padVibrationRightMotor,1) <= 0)
                {
                    ResetVibration((PlayerIndex)player);
                }
                else
                {
                    padVibrationLeftMotor -= 0.001f * ms;
                    padVibrationRightMotor -= 0.001f * ms;
                }
            }

            // Player Movement Handling  
            float offsetBaseX = 0;
            // The horizontal camera tilt used while steering depends on zoom: -6 when the camera
            // sits at the far distance, -8 at any other distance.
            if (Camera.OrbitDistance == cameraDistance_Far)
                offsetBaseX = -6;
            else
                offsetBaseX = -8;
            const float offsetBaseY = 20;
            // Steering, bomb and combo input are ignored while the player is in its killed pause
            // or a level-end sequence is running.
            if (Player.State != ePlayerState.KilledPause 
                && endLevelState == 0)
            {
                // Speed Handling Stick
                float yLeftUp = 0;
                float yLeftDown = 0;
                float xLeftLeft = 0;
                float xLeftRight = 0;
                // A stick direction counts only once its button flag reports the stick pushed that
                // way, and its magnitude is made positive. A stick at X = -0.7 gives xLeftLeft =
                // 0.7 and xLeftRight = 0, and a diagonal push sets one X value and one Y value
                // together.
                if (currGamePadState.IsButtonDown(Buttons.LeftThumbstickLeft))
                { xLeftLeft = currGamePadState.ThumbSticks.Left.X * -1; }
                if (currGamePadState.IsButtonDown(Buttons.LeftThumbstickRight))
                { xLeftRight = currGamePadState.ThumbSticks.Left.X; }
                if (currGamePadState.IsButtonDown(Buttons.LeftThumbstickUp))
                { yLeftUp = currGamePadState.ThumbSticks.Left.Y; }
                if (currGamePadState.IsButtonDown(Buttons.LeftThumbstickDown))
                { yLeftDown = currGamePadState.ThumbSticks.Left.Y * -1; }
                
                // Move Left
                if (xLeftLeft > 0.0f)
                {
                    // Turn rate scales with frame time, stick deflection and PlayerMoveVelFactor.
                    // The camera offsets close ms/1200 and ms/800 of their gap per frame (about
                    // 1.4% and 2.1% at 16.7 ms), so they lag behind the stick.
                    // steer_from_milliseconds eases toward -265 for left, -235 for right, and back
                    // to -250 when neither is held.
                    Player.RotateAngleX(-ms * (PlayerMoveVelFactor * xLeftLeft));
                    cameraOffsetRotationY = MathHelper.Lerp(cameraOffsetRotationY, -offsetBaseY * xLeftLeft, ms / 1200);
                    cameraOffsetRotationX = MathHelper.Lerp(cameraOffsetRotationX, offsetBaseX, ms / 800);
                    steer_from_milliseconds = MathHelper.Lerp(steer_from_milliseconds, -250 - 15.0f, ms / 300.0f);
                }
                // Move Right
                if (xLeftRight > 0.0f)
                {
                    Player.RotateAngleX(ms * (PlayerMoveVelFactor * xLeftRight));
                    cameraOffsetRotationY = MathHelper.Lerp(cameraOffsetRotationY, offsetBaseY * xLeftRight, ms / 1200);
                    cameraOffsetRotationX = MathHelper.Lerp(cameraOffsetRotationX, offsetBaseX, ms / 800);
                    steer_from_milliseconds = MathHelper.Lerp(steer_from_milliseconds, -250f + 15.0f, ms / 300.0f);
                }
                // Move Up
                if (yLeftUp > 0.0f)
                {
                    Player.RotateAngleY(-ms * (PlayerMoveVelFactor * yLeftUp));
                    // Vertical steering only tilts the camera X offset, toward 5 times the up
                    // deflection or -5 times the down deflection. It leaves the steering animation
                    // value alone.
                    cameraOffsetRotationX = MathHelper.Lerp(cameraOffsetRotationX, 5 * yLeftUp, ms / 1500);
                }
                // Move Down
                if (yLeftDown > 0.0f)
                {
                    Player.RotateAngleY(ms * (PlayerMoveVelFactor * yLeftDown));
                    cameraOffsetRotationX = MathHelper.Lerp(cameraOffsetRotationX, -5 * yLeftDown, ms / 1500);
                }
                // Return normal
                if (xLeftRight == 0.0f && xLeftLeft == 0.0f)
                    steer_from_milliseconds = MathHelper.Lerp(steer_from_milliseconds, -250, ms / 300.0f);

                // The eased steering value sets the position of the first custom avatar animation
                // directly, so each frame the avatar's pose sits at that point of the animation.
                customAnimations[0].CurrentPosition = TimeSpan.FromMilliseconds(steer_from_milliseconds);

                // Check dynamic key input
                // Bomb Drop
                if (GameState == eGameState.Play 
                    && Player.State == ePlayerState.Play)
                {
                    // Bomb and combo need a new press, not a held key: the key or button must be
                    // down this frame and up in the previous one.
                    if ((currKeyboardState.IsKeyDown(Keys.B) && prevKeyboardState.IsKeyUp(Keys.B))
                        || (currGamePadState.IsButtonDown(Buttons.RightThumbstickUp) && prevGamePadState.IsButtonUp(Buttons.RightThumbstickUp)))
                    {
                        // For GIGA BOMB
                        if (Player.Bomb > 0 && !JetboyBomb.Active)
                        {
                            // Only activation happens here. The bomb count is decremented when
                            // UpdatePlayer runs the bomb's state 0, and pressing again while a
                            // bomb is active does nothing.
                            JetboyBomb.Active = true;
                            JetboyBomb.State = 0; // Start from State 0
                        }
                        // If not Bomb remain
                        if (Player.Bomb <= 0)
                        {
                            // With no bombs left, the unavailable cue is created on first use and
                            // replaced by a fresh cue only when the previous one is no longer
                            // playing, so repeated presses do not stack the sound.
                            if (cueSound[(int)Sounds.Jetboy_Bomb_Unavailable] == null)
                                cueSound[(int)Sounds.Jetboy_Bomb_Unavailable] = audio.soundBank.GetCue("Jetboy_Bomb_Unavailable");
                            if (!cueSound[(int)Sounds.Jetboy_Bomb_Unavailable].IsPlaying)
                            {
                                cueSound[(int)Sounds.Jetboy_Bomb_Unavailable].Stop(AudioStopOptions.Immediate);
                                cueSound[(int)Sounds.Jetboy_Bomb_Unavailable] = audio.soundBank.GetCue("Jetboy_Bomb_Unavailable");
                                cueSound[(int)Sounds.Jetboy_Bomb_Unavailable].Play();
                            }
                        }
                    }
                }
                // Combo Test
                if (GameState == eGameState.Play 
                    && comboState == eComboState.Ready 
                    && Player.State == ePlayerState.Play)
                {
                    if ((currKeyboardState.IsKeyDown(Keys.A) && prevKeyboardState.IsKeyUp(Keys.A))
                        || (currGamePadState.IsButtonDown(Buttons.BigButton) && prevGamePadState.IsButtonUp(Buttons.BigButton)))
                    {
                        // A combo press only moves comboState to TransformationIn and restarts
                        // jetboyHugeTransformState at 0. This method does not advance the
                        // transformation any further.
                        comboState = eComboState.TransformationIn;
                        jetboyHugeTransformState = 0;
                    }
                }
            }
            // Fire flags cleared
            bool fireShotComplete = false;
            bool fireEffectComplete = false;
            // Player Shooting Handling
            if (Player.State != ePlayerState.KilledPause 
                && GameState == eGameState.Play 
                && endLevelState == 0)
            {
                // (Ultimate weapon) When combo activate fire special, or fire weapon power up
                if (currKeyboardState.IsKeyDown(Keys.Q) || currGamePadState.IsButtonDown(Buttons.LeftThumbstickDown))
                {
                    // The ultra gun silences the normal, power-up and effect cues at once, then
                    // keeps the huge shot cue playing for as long as the button is held.
                    if (comboState == eComboState.Activated)
                    {
                        if (cueSound[(int)Sounds.Jetboy_Shot_01] != null)
                        {
                            cueSound[(int)Sounds.Jetboy_Shot_01].Stop(AudioStopOptions.Immediate);
                            cueSound[(int)Sounds.Jetboy_Shot_01] = null;
                        }
                        if (cueSound[(int)Sounds.Jetboy_Shot_01_powerup] != null)
                        {
                            cueSound[(int)Sounds.Jetboy_Shot_01_powerup].Stop(AudioStopOptions.Immediate);
                            cueSound[(int)Sounds.Jetboy_Shot_01_powerup] = null;
                        }
                        if (cueSound[(int)Sounds.Jetboy_Shot_02] != null)
                        {
                            cueSound[(int)Sounds.Jetboy_Shot_02].Stop(AudioStopOptions.Immediate);
                            cueSound[(int)Sounds.Jetboy_Shot_02] = null;
                        }
                        if (cueSound[(int)Sounds.Jetboy_Shot_02_powerup] != null)
                        {
                            cueSound[(int)Sounds.Jetboy_Shot_02_powerup].Stop(AudioStopOptions.Immediate);
                            cueSound[(int)Sounds.Jetboy_Shot_02_powerup] = null;
                        }
                        if (cueSound[(int)Sounds.Jetboy_Shot_Huge] == null) 
                        { 
                            cueSound[(int)Sounds.Jetboy_Shot_Huge] = audio.soundBank.GetCue("Jetboy_Shot_Huge");
                            cueSound[(int)Sounds.Jetboy_Shot_Huge].Play();
                        }
                        Player.FireSetUp(eFireType.UltraGun, 40, 10, 1f, 0f, 0.012f, 0.25f, 1000);
                    }
                    else if (Player.WeaponPowerup)
                    {
                        // The power-up gun takes over from the normal shot: it stops the normal
                        // cue as authored rather than at once, and starts its own cue only when
                        // its slot is empty.
                        if (cueSound[(int)Sounds.Jetboy_Shot_01] != null)
                        {
                            cueSound[(int)Sounds.Jetboy_Shot_01].Stop(AudioStopOptions.AsAuthored);
                            cueSound[(int)Sounds.Jetboy_Shot_01] = null;
                        }
                        if (cueSound[(int)Sounds.Jetboy_Shot_01_powerup] == null) 
                        {
                            cueSound[(int)Sounds.Jetboy_Shot_01_powerup] = audio.soundBank.GetCue("Jetboy_Shot_01_powerup");
                            cueSound[(int)Sounds.Jetboy_Shot_01_powerup].Play();
                        }
                        Player.FireSetUp(eFireType.PowerGun, PlayerFireFreq, 50, 0.25f, 0f, 0.02f, 0f, 5);
                    }
                    else
                    {
                        // A cue slot holds a cue only while its sound belongs to an ongoing hold.
                        // The cue is created and played on the first held frame and left alone on
                        // later ones.
                        if (cueSound[(int)Sounds.Jetboy_Shot_01] == null)
                        {
                            cueSound[(int)Sounds.Jetboy_Shot_01] = audio.soundBank.GetCue("Jetboy_Shot_01");
                            cueSound[(int)Sounds.Jetboy_Shot_01].Play();
                        }
                        // The plain gun passes six times PlayerFireFreq in its setup, against
                        // PlayerFireFreq alone for the power-up gun.
                        Player.FireSetUp(eFireType.PowerGun, PlayerFireFreq * 6, 90, 0.2f, 0f, 0.01f, 0f, 5);
                    }
                    // Fire is held rather than edge-triggered: on every frame Q or a downward left
                    // stick is held, one weapon is configured and FireShot is called.
                    // fireShotComplete then stops the release handling below from running. A
                    // downward stick push therefore both steers down and fires.
                    Player.FireShot();
                    fireShotComplete = true;
                }
            }
            // On frames with no shot, the player's fire is reset and the cues below are stopped
            // and their slots set to null, so the next press starts fresh cues.
            if (!fireShotComplete && !fireEffectComplete)
                Player.FireReset();
            // Shot sound stop
            if (!fireShotComplete)
            {
                if (cueSound[(int)Sounds.Jetboy_Shot_01] != null)
                {
                    cueSound[(int)Sounds.Jetboy_Shot_01].Stop(AudioStopOptions.AsAuthored);
                    cueSound[(int)Sounds.Jetboy_Shot_01] = null;
                }
                if (cueSound[(int)Sounds.Jetboy_Shot_01_powerup] != null)
                {
                    cueSound[(int)Sounds.Jetboy_Shot_01_powerup].Stop(AudioStopOptions.AsAuthored);
                    cueSound[(int)Sounds.Jetboy_Shot_01_powerup] = null;
                }
            }
            // Effect sound stop
            if (!fireEffectComplete)
            {
                if (cueSound[(int)Sounds.Jetboy_Shot_02] != null)
                {
                    cueSound[(int)Sounds.Jetboy_Shot_02].Stop(AudioStopOptions.AsAuthored);
                    cueSound[(int)Sounds.Jetboy_Shot_02] = null;
                }
                if (cueSound[(int)Sounds.Jetboy_Shot_02_powerup] != null)
                {
                    cueSound[(int)Sounds.Jetboy_Shot_02_powerup].Stop(AudioStopOptions.AsAuthored);
                    cueSound[(int)Sounds.Jetboy_Shot_02_powerup] = null;
                }
            }
            // Any special shot sound stop
            if (!fireShotComplete && !fireEffectComplete
                || comboState != eComboState.Activated)
            {
                // The condition reads as (no shot and no effect) or combo not Activated. The huge
                // shot cue therefore ends either when fire is released or as soon as the combo
                // leaves the Activated state, even with fire still held.
                if (cueSound[(int)Sounds.Jetboy_Shot_Huge] != null)
                {
                    cueSound[(int)Sounds.Jetboy_Shot_Huge].Stop(AudioStopOptions.AsAuthored);
                    cueSound[(int)Sounds.Jetboy_Shot_Huge] = null;
                }
            }
            // Return player camera to normal position
            if (!Player.press_move)
            {
                // When Player.press_move is false, the camera offsets drift back to offsetBaseX
                // and 0 by ms/800 of the gap per frame. The turn speed factor then eases toward
                // its minimum while firing and its maximum otherwise.
                cameraOffsetRotationX = MathHelper.Lerp(cameraOffsetRotationX, offsetBaseX, ms / 800);
                cameraOffsetRotationY = MathHelper.Lerp(cameraOffsetRotationY, 0, ms / 800);
            }
            // Mode actual speed movement
            if (Player.press_fire)
                PlayerMoveVelFactor = MathHelper.Lerp(PlayerMoveVelFactor, PlayerMoveVelMin, ms / 100);
            else
                PlayerMoveVelFactor = MathHelper.Lerp(PlayerMoveVelFactor, PlayerMoveVelMax, ms / 100);
            // Press button start for continue
            if (GameState == eGameState.Continue)
            {
                // Any of these new presses accepts a continue. The fire block above has already
                // run with GameState still Continue, so the Q or stick press that continues does
                // not also fire on this frame.
                if ((currKeyboardState.IsKeyDown(Keys.Q) && prevKeyboardState.IsKeyUp(Keys.Q)) 
                    || (currGamePadState.IsButtonDown(Buttons.LeftThumbstickDown) && prevGamePadState.IsButtonUp(Buttons.LeftThumbstickDown))
                    || (currKeyboardState.IsKeyDown(Keys.E) && prevKeyboardState.IsKeyUp(Keys.E))
                    || (currGamePadState.IsButtonDown(Buttons.DPadDown) && prevGamePadState.IsButtonUp(Buttons.DPadDown))
                    || (currGamePadState.IsButtonDown(Buttons.BigButton) && prevGamePadState.IsButtonUp(Buttons.BigButton))
                    || (currGamePadState.IsButtonDown(Buttons.X) && prevGamePadState.IsButtonUp(Buttons.X)))
                {
                    // Continuing uses the same Invulnerability entry that UpdatePlayer uses after
                    // a death. It also clears score, combo counter, multiplier and bomb recharge,
                    // resets life to 3 and spends one continue.
                    GameState = eGameState.Play;
                    Player.InvulnerabilityMilliseconds = PlayerInvulnerability_msec;
                    PlayerBlink = TimeSpan.FromMilliseconds(PlayerMsBlink);
                    Player.State = ePlayerState.Invulnerability;
                    Player.WeaponPowerup = false;
                    PlayerIncomingSequenceActive = true;
                    Player.Life = 3; Player.Score = 0; Player.comboCounter = 0;
                    Player.Multiplier = 1; Player.BombRecharger = 0; Player.Continue--;
                    // In-game pop-up messages
                    msg = new Message(graphicsDevice, "LEVEL " + currentLevel.ToString("D2"), PlayerInvulnerability_msec, fontMed,
                        new Vector2(0, -160), Matrix.Identity);
                    // currentLevel is shown with two digits, so level 3 reads LEVEL 03. Both
                    // messages last PlayerInvulnerability_msec, and the second one also takes
                    // PlayerMsBlink.
                    msg.Color = levelMsgColor;
                    listMessage.Add(msg);
                    msg = new Message(graphicsDevice, "GET READY!", PlayerInvulnerability_msec, PlayerMsBlink, fontMed,
                        new Vector2(0, -200), Matrix.Identity);
                    msg.Color = levelMsgColorHiLight;
                    listMessage.Add(msg);
                }
            }
            // Camera distance handling - Manual debug
            if (currKeyboardState.IsKeyDown(Keys.Z))
                Camera.OrbitDistance += 8;
            // Z and X move the camera 8 units per frame while held, so the zoom speed depends on
            // the frame rate.
            if (currKeyboardState.IsKeyDown(Keys.X))
                Camera.OrbitDistance -= 8;
            // Assign prev gamepad states to current
            prevGamePadState = currGamePadState;
            // These must stay the last statements. Every rising-edge test above compares against
            // them, and setting them earlier would make current and previous equal, so those tests
            // would never see a new press.
            prevKeyboardState = currKeyboardState;
        }
        /// <summary>
        /// Satellites Setup and Inits;
        /// </summary>
        bool SatelliteSetUp(int index, eSatelliteType type,
            float orbit, Vector3 velocity, float add_velocity,
            bool reverse_axes)
        {
            // Sets up one slot of satelliteData and reports whether the index fits below
            // maxSatellites. add_velocity goes only into addVel.X, and Active and Visible are left
            // to SatellitesSet.
            if (index >= maxSatellites) return false;

            satelliteData[index].baseModel.Velocity = velocity;
            satelliteData[index].orbit = orbit;
            satelliteData[index].addVel.X = add_velocity;
            satelliteData[index].type = type;
            // Spin toggling and orbit changes start off, and the explosion timer starts at zero,
            // for every slot set up here.
            satelliteData[index].toggleSpin = false;
            satelliteData[index].orbitChangeable = false;
            satelliteData[index].orbitReverseAxes = reverse_axes;
            satelliteData[index].timerExplosion = new TimeSpan(0);
            return true;
        }
        /// <summary>
        /// Turns on the first max satellites of one type and turns off the rest. Killer satellites
        /// use the slots below maxSatellitesKiller and target satellites start at
        /// maxSatellitesKiller, so the type picks the slot range. A type other than these two
        /// changes nothing and still returns true.
        /// </summary>
        bool SatellitesSet(eSatelliteType type, int max, float add_velocity_factor)
        {
            switch (type)
            {
                case eSatelliteType.Killer:
                    // Satelittes index
                    for (int i = 0; i < maxSatellitesKiller; i++)
                    {
                        satelliteData[i].baseModel.Active = false;
                        satelliteData[i].baseModel.Visible = false;
                    }
                    // Max satellites per level
                    if (max > maxSatellitesKiller) return false;
                    for (int i = 0; i < max; i++)
                    {
                        satelliteData[i].baseModel.Active = true;
                        satelliteData[i].baseModel.Visible = true;
                        // addVel is multiplied in place, so the factor builds up across calls
                        // unless the vector is set again in between. A value of 0.5 becomes 1.0
                        // after one call with factor 2, and 2.0 after a second.
                        satelliteData[i].addVel *= add_velocity_factor;
                        satelliteData[i].timerExplosion = new TimeSpan(0);
                    }
                    break;
                case eSatelliteType.Target:
                    // Satelittes index
                    for (int i = maxSatellitesKiller; i < maxSatellites; i++)
                    {
                        satelliteData[i].baseModel.Active = false;
                        satelliteData[i].baseModel.Visible = false;
                    }
                    // Max satellites per level
                    if (max > maxSatellitesTarget) return false;
                    // Target slots begin right after the killer slots. For example, if
                    // maxSatellitesKiller were 4 and max were 3, slots 4, 5 and 6 would be turned
                    // on, each with energy 50.
                    for (int i = maxSatellitesKiller; i < (maxSatellitesKiller + max); i++)
                    {
                        satelliteData[i].baseModel.Active = true;
                        satelliteData[i].baseModel.Visible = true;
                        satelliteData[i].addVel *= add_velocity_factor;
                        satelliteData[i].timerExplosion = new TimeSpan(0);
                        satelliteData[i].energy = 50;
                    }
                    break;
            }
            return true;
        }
        /// <summary>
        /// Eases the camera orbit distance toward cameraDistance_Near by ms/2500 of the gap each
        /// frame, and clears cameraUpdateDistance once the distance is close enough.
        /// </summary>
        void UpdateCameraDistance(GameTime gameTime)
        {
            float ms = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
           
            Camera.OrbitDistance = MathHelper.Lerp(Camera.OrbitDistance, cameraDistance_Near,
                ms / 2500);
            // Both distances are rounded up to whole numbers, and 37.5 is taken off the camera's
            // before they are compared, so an approach from farther out stops short of the target.
            // If cameraDistance_Near were 100, an orbit of 137.2 gives 138 - 37.5 = 100.5 and
            // keeps easing, while 137.0 gives 99.5 and stops.
            if ((int)Math.Ceiling(Camera.OrbitDistance) - 37.5f <= (int)Math.Ceiling(cameraDistance_Near))
                cameraUpdateDistance = false;
        }
        /// <summary>
        /// Advances the player for one frame: change notifications, movement and firing, the models
        /// that follow the player, state timers, the UFO power-up flock, the collision alert and
        /// the bomb.
        /// </summary>
        void UpdatePlayer(GameTime gameTime)
        {
            float ms = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            // Alert message for MAX BOMB, POWER-UP, LIVES
            if (Player.changedMultiplier == true)
            {
                // These change flags are only read in this method, so each frame a flag stays set
                // adds another copy of its message to listMessage.
                interfaceNotifyMultiplier.Start(4f);
            }
            if (Player.changedLives)
            {
                // Pickup messages sit at an offset of (180, 280) in a frame built from
                // Planetoide's rotation followed by its translation. The 1UP and multiplier cases
                // also start their interface notifiers, with 3f and 4f.
                msg = new Message(graphicsDevice, "+ 1UP", 3000, 500, fontMed,
                new Vector2(180, 280), Planetoide.RotationMatrix * Matrix.CreateTranslation(Planetoide.Position));
                msg.Color = new Color(0, 240, 0);
                listMessage.Add(msg);
                interfaceNotifyLives.Start(3f);
            }
            if (Player.changedBombs)
            {
                msg = new Message(graphicsDevice, "+ 1 GIGA BOMB", 3000, 500, fontMed,
                    new Vector2(180, 280), Planetoide.RotationMatrix * Matrix.CreateTranslation(Planetoide.Position));
                msg.Color = new Color(0, 240, 0);
                listMessage.Add(msg);
            }
            if (Player.changedPowerup)
            {
                msg = new Message(graphicsDevice, "POWER-UP", 3000, 500, fontMed,
                new Vector2(180, 280), Planetoide.RotationMatrix * Matrix.CreateTranslation(Planetoide.Position));
                msg.Color = new Color(0, 240, 0);
                listMessage.Add(msg);
            }
            
            // Movement, state and fire updates run before the followers below copy Player.Position
            // and RotationMatrix, so the avatar dummy and jet models take this frame's pose.
            Player.UpdateMovement(gameTime);
            Player.Update(gameTime);
            Player.UpdateFire(gameTime);

            // Until the avatar renderer exists, LoadAvatar is called every frame and the dummy is
            // not updated.
            if (avatarRenderer == null)
                LoadAvatar(gameTime);
            else
            {
                dummy.Position = Player.Position;
                dummy.Scale = 3f;
                dummy.RotationMatrix = Player.RotationMatrix;
                dummy.Update();
            }

            // ModelTypeIndex 0 moves the normal jet model; any other value moves the huge jet
            // model instead.
            if (Player.ModelTypeIndex == 0)
            {
                JetboyJet.Position = Player.Position;
                JetboyJet.RotationMatrix = Player.RotationMatrix;
            }
            else
            {
                JetboyHugeJet.Position = Player.Position;
                JetboyHugeJet.RotationMatrix = Player.RotationMatrix;
            }

            // Jet boy thruster animation
            if (timerPlayerJetUpdate <= TimeSpan.Zero)
            {
                // The thrusters flicker by swapping scale each time this timer runs out. The timer
                // is refilled to 8 ms and only reduced on frames where it does not fire, so at
                // 16.7 ms per frame it goes from 8 to -8.7 and toggles on the next frame: one
                // toggle every second frame. Exact float comparison works because in this method
                // the scales are only assigned these literals.
                timerPlayerJetUpdate = TimeSpan.FromMilliseconds(8);
                if (Player.ModelTypeIndex == 0)
                {
                    if (JetboyJet.Scale == 0.89f)
                        JetboyJet.Scale = 1.0f;
                    else
                        JetboyJet.Scale = 0.89f;
                }
                else
                {
                    if (JetboyHugeJet.Scale == 1.0f)
                        JetboyHugeJet.Scale = 1.1f;
                    else
                        JetboyHugeJet.Scale = 1.0f;
                }
            }
            else
                timerPlayerJetUpdate -= gameTime.ElapsedGameTime;
            // Player state
            switch (Player.State)
            {
                case ePlayerState.Invulnerability:
                    // The blink uses the Milliseconds component of PlayerBlink, not its total.
                    // From 0 to 100 ms the player is hidden; from 100 ms up to PlayerMsBlink it
                    // shows at 0.9 alpha; exactly 100 leaves alpha unchanged. When the timer runs
                    // out it is refilled to PlayerMsBlink.
                    PlayerBlink -= gameTime.ElapsedGameTime;
                    if (PlayerBlink.Milliseconds > 0 && PlayerBlink.Milliseconds < 100)
                        Player.alpha = 0f;
                    if (PlayerBlink.Milliseconds > 100 && PlayerBlink.Milliseconds < PlayerMsBlink)
                        Player.alpha = 0.9f;
                    if (PlayerBlink.Milliseconds <= 0)
                        PlayerBlink = TimeSpan.FromMilliseconds(PlayerMsBlink);
                    // Meanwhile the orbit radius eases out toward PlayerOrbit_Far by ms/500 of the
                    // gap per frame.
                    Player.OrbitRay = MathHelper.Lerp(Player.OrbitRay, PlayerOrbit_Far, ms / 500);
                    // Leaving Invulnerability needs two things. InvulnerabilityMilliseconds must
                    // be exactly 0, which this method only ever sets to
                    // PlayerInvulnerability_msec. OrbitRay must equal PlayerOrbit_Far after
                    // rounding to one decimal place. Normal play then resumes and the incoming
                    // sequence flag is cleared.
                    if (Player.InvulnerabilityMilliseconds == 0 && Math.Round(Player.OrbitRay, 1) == PlayerOrbit_Far)
                    {
                        Player.State = ePlayerState.Play;
                        PlayerIncomingSequenceActive = false;
                    }
                    break;
                case ePlayerState.Play:
                case ePlayerState.InvulnerabilityNoBlink:
                    // In these states full opacity is forced every frame, except during a
                    // transformation in or out or a level-end sequence, where alpha is left as it
                    // is.
                    if (comboState != eComboState.TransformationIn 
                        && comboState != eComboState.TransformationOut
                        && endLevelState == 0)
                        Player.alpha = 1.0f;
                    break;
                case ePlayerState.KilledPause:
                    PlayerKilledPause -= gameTime.ElapsedGameTime;
                    // While more than 2500 ms of the killed pause remain, every frame adds one
                    // medium explosion and two randomly moving point particles at the player, so
                    // the burst covers only the early part of the pause.
                    if (PlayerKilledPause > TimeSpan.FromMilliseconds(2500))
                    {
                        particlesExplosionMed.AddParticle(Player.Position, new Vector3(0f, 0f, 0f),
                            Player.RotationMatrix);
                        for (int i = 0; i < 2; i++)
                        {
                            particlesPoint06.AddParticle(Player.Position,
                                new Vector3((float)rnd.NextDouble(), (float)rnd.NextDouble(), (float)rnd.NextDouble()),
                                Matrix.CreateFromYawPitchRoll((float)rnd.NextDouble(), (float)rnd.NextDouble(),
                                    (float)rnd.NextDouble()));
                        }
                    }
                    // Respawn waits for the pause to run out and is held back during Continue,
                    // GameOver and Pause. In Continue the player stays in KilledPause until the
                    // continue press in HandleInput moves it to Invulnerability.
                    if (PlayerKilledPause <= TimeSpan.FromSeconds(0) 
                        && GameState != eGameState.Continue && GameState != eGameState.GameOver 
                        && GameState != eGameState.Pause)
                    {
                        Player.InvulnerabilityMilliseconds = PlayerInvulnerability_msec;
                        PlayerBlink = TimeSpan.FromMilliseconds(PlayerMsBlink);
                        Player.State = ePlayerState.Invulnerability;
                        Player.WeaponPowerup = false;
                        // In-game pop-up messages for level restart
                        msg = new Message(graphicsDevice, "LEVEL " + currentLevel.ToString("D2"), PlayerInvulnerability_msec, fontMed,
                            new Vector2(0, -160), Matrix.Identity);
                        msg.Color = levelMsgColor;
                        listMessage.Add(msg);
                        msg = new Message(graphicsDevice, "GET READY!", PlayerInvulnerability_msec, PlayerMsBlink, fontMed,
                            new Vector2(0, -200), Matrix.Identity);
                        msg.Color = levelMsgColorHiLight;
                        listMessage.Add(msg);
                        audio.soundBank.PlayCue("Jetboy_Incoming");
                    }
                    // While killed, the orbit radius eases toward 3200 during the countdown phase
                    // and toward 2500 otherwise.
                    if (levelPhase == eLevelPhase.countDown)
                        Player.OrbitRay = MathHelper.Lerp(Player.OrbitRay, 3200, ms / 500);
                    else
                        Player.OrbitRay = MathHelper.Lerp(Player.OrbitRay, 2500, ms / 500);
                    break;
            }

            // UFOs Power up handling
            if (!Player.WeaponPowerup 
                && (UfosFlockEnemy != null && !UfosFlockEnemy[0].Active() && !bonusUfoPowerUp.Active
                && !UfosFlockEnemy[0].start))
            {
                // Without the weapon power-up, the first UFO flock is started whenever it is
                // neither active nor already starting and the bonus power-up UFO is not active.
                UfosFlockEnemy[0].Start(3000, 112000, 8000, 1,
                        new Vector2(0.02f, 0.002f), 1f, 0.9f);
            }

            // Collision alert for FallObjects
            JetboyCollisionAlert.Active = false;
            // The alert is worked out afresh each frame. It goes on for the first active falling
            // object within playerCollisionAlertMinDistance whose alpha is below 1, and otherwise
            // for the first killer satellite within that distance.
            float distance;
            for (int i = 0; i < FallObject.Length; i++)
            {
                if (FallObject[i] != null && FallObject[i].active)
                {
                    distance = Vector3.Distance(Player.Position, FallObject[i].GetBaseModel().Position);
                    if (distance < playerCollisionAlertMinDistance && FallObject[i].GetBaseModel().alpha < 1f)
                    {
                        JetboyCollisionAlert.Active = true;
                        break;
                    }
                }
            }
            // Collision alert for Satelites
            if (!JetboyCollisionAlert.Active)
            {
                // Only killer satellites raise the alert. Target satellites never do.
                for (int i = 0; i < maxSatellitesKiller; i++)
                {
                    distance = Vector3.Distance(Player.Position, satelliteData[i].baseModel.Position);
                    if (distance < playerCollisionAlertMinDistance)
                    {
                        JetboyCollisionAlert.Active = true;
                        break;
                    }
                }
            }
            if (JetboyCollisionAlert.Active)
            {
                JetboyCollisionAlert.Position = Player.Position;
                JetboyCollisionAlert.RotationMatrix = Player.RotationMatrix;
                JetboyCollisionAlert.timer -= gameTime.ElapsedGameTime;
                // The alert blinks on the Milliseconds component of its own timer: below 150 ms it
                // drops to 0.1 alpha, from 150 ms up to collisionAlertBlinkInterval it is fully
                // visible, and when the timer runs out it is refilled. The timer keeps its value
                // while the alert is off.
                if (JetboyCollisionAlert.timer.Milliseconds > 0 && JetboyCollisionAlert.timer.Milliseconds < 150)
                    JetboyCollisionAlert.alpha = 0.1f;
                if (JetboyCollisionAlert.timer.Milliseconds > 150
                    && JetboyCollisionAlert.timer.Milliseconds < collisionAlertBlinkInterval)
                    JetboyCollisionAlert.alpha = 1f;
                if (JetboyCollisionAlert.timer.Milliseconds <= 0)
                    JetboyCollisionAlert.timer = TimeSpan.FromMilliseconds(collisionAlertBlinkInterval);
            }
            // End collision alert
            JetboyBomb.Update();
            if (JetboyBomb.Active)
            {
                JetboyBomb.Position = Player.Position;
                JetboyBomb.RotationMatrix = Player.RotationMatrix;
                switch (JetboyBomb.State)
                {
                    case 0:  // Start cicle
                        JetboyBomb.Visible = true;
                        JetboyBomb.alpha = 1f;
                        JetboyBomb.Scale = 0.1f;
                        JetboyBomb.BoundingSphereRadiusAdjust = 6f; // Start value
                        // The bomb is paid for here, on its first active frame, not when the
                        // button is pressed.
                        Player.Bomb--;
                        audio.soundBank.PlayCue("Jetboy_Explosion_Bomb");
                        JetboyBomb.State += 1;
                        break;
                    case 1:  // Explosion special bloom
                        // State 1 lasts a single frame and only starts the dynamic bloom that
                        // state 4 later waits on.
                        bloom.StartDynamic(8, 0.006f, 0f, 0.003f, true);
                        JetboyBomb.State += 1;
                        break;
                    case 2: // Expansion
                        // The blast grows toward scale 2 by ms/300 of the gap per frame. Starting
                        // from 0.1 with 16.7 ms frames, the gap shrinks by about 5.6% a frame, so
                        // the scale passes 1 after about 12 frames, roughly 0.2 s. Collision and
                        // destruction are checked once, on that frame.
                        JetboyBomb.Scale = MathHelper.Lerp(JetboyBomb.Scale, 2f,
                            ms / 300);
                        if (JetboyBomb.Scale > 1)
                        {
                            JetboyBombCheckCollisionAndDestroy();
                            JetboyBomb.State += 1;
                        }
                        break;
                    case 3: // Fade out
                        JetboyBomb.Scale = MathHelper.Lerp(JetboyBomb.Scale, 2f,
                            ms / 300);
                        // Growth continues while alpha falls by 0.001 per ms, about one second for
                        // a full fade. An alpha that goes below zero is set to exactly 0 on the
                        // next frame, which the end test needs.
                        if (JetboyBomb.alpha > 0f)
                            JetboyBomb.alpha -= ms * 0.001f;
                        else
                            JetboyBomb.alpha = 0f;
                        // End
                        if (JetboyBomb.Scale >= 1.6f && JetboyBomb.alpha == 0f)
                            JetboyBomb.State += 1;
                        break;
                    case 4:
                        // The bomb stays active, so no new bomb can start, until the bloom effect
                        // reports dynamicState 0.
                        if (bloom.dynamicState == 0)
                        {
                            JetboyBomb.Active = false;
                            JetboyBomb.Visible = false;
                        }
                        break;
                }
            }
        }
        #endregion
    }
}
