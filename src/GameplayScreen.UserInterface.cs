/*
 * Draws the gameplay heads-up display each frame inside one sprite batch. It shows the time panel,
 * wave count, player and top scores, multiplier, bomb and life counters, and combo meter, plus the
 * surviving-cell tally during the level's ending phase and a blinking invulnerability label. Each
 * number is turned into text only when its value differs from a cached copy, and a counter whose
 * notify flag is active gets a second, enlarged copy drawn over it. Besides drawing, the method
 * decrements several blink timers by the frame's elapsed game time, so the blink speed depends on
 * it being called exactly once per frame. The continue countdown and combo-ready prompts are drawn
 * even when the main HUD is switched off.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace AvatarOrbitroid
{
    /// <summary>
    /// This screen implements the actual game logic.
    /// </summary>
    partial class GameplayScreen : GameScreen
    {

        /// <summary>
        /// Positions are laid out for a 1280-wide screen and multiplied by uiScaleFactor, so a
        /// 1920-pixel viewport gives 1.5 and a 640-pixel one gives 0.5; everything is anchored to
        /// safeArea edges plus UIborderFactor offsets.
        /// </summary>
        public void DrawUserInterface(float aspect_ratio, Matrix view, Matrix projection, GameTime gameTime)
        {
            // UI scale factor
            float uiScaleFactor = graphicsDevice.Viewport.Width / 1280f;

            // ==================================== BEGIN 2D

            // begin sprite drawing
            spriteBatch.Begin( SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState );

            // Only the HUD counters, the combo and cell displays and the invulnerability blink sit
            // inside this block; the continue and combo-ready prompts below are drawn whether or
            // not the HUD is on.
            if( drawUserInterface )
            {

            // temp colors
            Color CAP_YELLOW = new Color( 225, 200, 50, 200 );
            // The alpha of 200 lets these colours blend with the scene, since the batch uses alpha
            // blending.
            Color CAP_BLUE = new Color( 99, 233, 255, 200 );
            Color CAP_LIGHTORANGE = new Color( 225, 210, 40, 250 );
            // Vertical offset in 1280-scale units from the safe-area top to the multiplier panel;
            // the multiplier text is placed 34 units below it.
            float levelUI2DYDisp = 14;

            // ...time
            spriteBatch.Draw( texIfTime, new Vector2( safeArea.Center.X, safeArea.Bottom - UIborderFactor.Height * uiScaleFactor ),
                                null, Color.White, 0.0f, new Vector2( texIfTime.Width / 2, texIfTime.Height / 1.25f ), uiScaleFactor * 0.9f, SpriteEffects.None, 0.0f );

            // ...waves
            if( numUIWaves != levelParameters.UfoWaves ) {
                // Re-formatting only on change avoids building a new string every frame; "D2" pads
                // to at least two digits, so 7 becomes "07" while 123 stays "123".
                numUIWaves = levelParameters.UfoWaves;
                textUIWaves = levelParameters.UfoWaves.ToString("D2");
            }

            // The text is lifted above the bottom border by its own measured height so its
            // baseline clears the time panel drawn just before.
            spriteBatch.DrawString( fontCalibriBig, textUIWaves,
                new Vector2( safeArea.Center.X, safeArea.Bottom - (UIborderFactor.Height - 16) * uiScaleFactor - fontCalibriBig.MeasureString( textUIWaves ).Y * uiScaleFactor ),
                CAP_LIGHTORANGE, 0, originUITextWaves, uiScaleFactor, SpriteEffects.None, 0 );

            // The pulse copy uses the same position and origin as the base text and only scales it
            // further by scaleAdd, so it grows around the same anchor point.
            if( interfaceNotifyWaves.active ) {
                spriteBatch.DrawString( fontCalibriBig, textUIWaves,
                    new Vector2( safeArea.Center.X, safeArea.Bottom - (UIborderFactor.Height - 16) * uiScaleFactor - fontCalibriBig.MeasureString( textUIWaves ).Y * uiScaleFactor ),
                    CAP_LIGHTORANGE, 0, originUITextWaves, uiScaleFactor * interfaceNotifyWaves.scaleAdd, SpriteEffects.None, 0 );
            }

            // ...score
            spriteBatch.DrawString( fontCalibriMed, "PLAYER SCORE", new Vector2( safeArea.Left + UIborderFactor.X * uiScaleFactor, safeArea.Top + UIborderFactor.Y * uiScaleFactor ),
                                    CAP_BLUE, 0, Vector2.Zero, uiScaleFactor, SpriteEffects.None, 0 );

            if( numUIScore != Player.Score) {
                numUIScore = Player.Score;
                // The leftmost zero sits fifteen digit places from the right, so the score is
                // always padded to fifteen digits, and the comma adds group separators; 1234
                // becomes 000,000,000,001,234 under a culture that groups by threes with commas.
                textUIScore = Player.Score.ToString("000000000000##,#");
            }
            
            spriteBatch.DrawString( fontCalibriMed, textUIScore,
                new Vector2( safeArea.Left + UIborderFactor.X * uiScaleFactor, safeArea.Top + UIborderFactor.Y * uiScaleFactor + fontCalibriMed.MeasureString( textUIScore ).Y * uiScaleFactor ),
                CAP_YELLOW, 0, Vector2.Zero, uiScaleFactor, SpriteEffects.None, 0.0f );

            // ...hi-score
            text = "OVERTOP SCORE";
            // Right alignment: the measured text width (scaled) and the border offset are both
            // subtracted from the safe-area right edge.
            spriteBatch.DrawString( fontCalibriMed, text,
                                    new Vector2( safeArea.Right - fontCalibriMed.MeasureString( text ).X * uiScaleFactor - UIborderFactor.X * uiScaleFactor, safeArea.Top + UIborderFactor.Y * uiScaleFactor ),
                                    CAP_BLUE, 0, Vector2.Zero, uiScaleFactor, SpriteEffects.None, 0 );

            if( numUIHiScore != HiScore) {
                numUIHiScore = HiScore;
                textUIHiScore = HiScore.ToString("000000000000##,#");
            }
            
            // Placed one scaled line height below the label, mirroring the player score on the
            // left.
            spriteBatch.DrawString( fontCalibriMed, textUIHiScore,
                                    new Vector2( safeArea.Right - fontCalibriMed.MeasureString( textUIHiScore ).X * uiScaleFactor - UIborderFactor.X * uiScaleFactor, safeArea.Top + UIborderFactor.Y * uiScaleFactor + fontCalibriMed.MeasureString( textUIHiScore ).Y * uiScaleFactor ),
                                    CAP_YELLOW, 0, Vector2.Zero, uiScaleFactor, SpriteEffects.None, 0 );

            // ...multiply
            spriteBatch.Draw( texIfMultiply, new Vector2( safeArea.Center.X, safeArea.Top + levelUI2DYDisp * uiScaleFactor ), null, Color.White, 0.0f,
                            new Vector2( texIfMultiply.Width / 2, 0.0f ), uiScaleFactor, SpriteEffects.None, 0.0f );

            if( numUIMultiplier != Player.Multiplier ) {
                numUIMultiplier = Player.Multiplier;
                textUIMultiplier = Player.Multiplier.ToString("D2");
            }

            // Using half the measured size as the origin centres the two-digit multiplier on its
            // point, 20 units right of screen centre.
            spriteBatch.DrawString( fontCalibriSmall, textUIMultiplier,
                                    new Vector2( safeArea.Center.X + 20.0f * uiScaleFactor, safeArea.Top + ( levelUI2DYDisp + 34.0f ) * uiScaleFactor ),
                                    CAP_LIGHTORANGE, 0, fontCalibriSmall.MeasureString( textUIMultiplier ) / 2, uiScaleFactor, SpriteEffects.None, 0 );
            
            if( interfaceNotifyMultiplier.active ) {
                spriteBatch.DrawString( fontCalibriSmall, textUIMultiplier,
                                        new Vector2( safeArea.Center.X + 20.0f * uiScaleFactor, safeArea.Top + ( levelUI2DYDisp + 34.0f ) * uiScaleFactor ),
                                        CAP_LIGHTORANGE, 0, fontCalibriSmall.MeasureString( textUIMultiplier ) / 2, uiScaleFactor * interfaceNotifyMultiplier.scaleAdd, SpriteEffects.None, 0 );
            }
            
            // ...bomb
            spriteBatch.Draw( texIfBomb[ Player.Bomb ], new Vector2( safeArea.Left + 20.0f * uiScaleFactor, safeArea.Bottom - 20.0f * uiScaleFactor), null, Color.White, 0.0f, new Vector2( 0, texIfBomb[Player.Bomb].Height), uiScaleFactor, SpriteEffects.None, 0.0f );

            // ...life counter
            spriteBatch.Draw( texIfLife, new Vector2( safeArea.Right - UIborderFactor.X * uiScaleFactor, safeArea.Bottom - UIborderFactor.Height * uiScaleFactor), null, Color.White,
                               0.0f, new Vector2( texIfLife.Width, texIfLife.Height), uiScaleFactor, SpriteEffects.None, 0.0f );

            // Same change-driven caching as the other counters; the text is drawn left of the life
            // icon, which is anchored by its bottom-right corner.
            if( numUILives != Player.Life ) {
                numUILives = Player.Life;
                textUILives = Player.Life.ToString("D2");
            }

            spriteBatch.DrawString( fontCalibriSmall, textUILives,
                                    new Vector2( safeArea.Right - (UIborderFactor.X + 65) * uiScaleFactor, safeArea.Bottom - UIborderFactor.Height * uiScaleFactor - fontCalibriSmall.MeasureString( textUILives ).Y * uiScaleFactor ),
                                    CAP_YELLOW, 0, fontCalibriSmall.MeasureString( textUILives ) / 2, uiScaleFactor, SpriteEffects.None, 0 );
            
            if( interfaceNotifyLives.active ) {
                spriteBatch.DrawString( fontCalibriSmall, textUILives,
                                    new Vector2( safeArea.Right - (UIborderFactor.X + 65) * uiScaleFactor, safeArea.Bottom - UIborderFactor.Height * uiScaleFactor - fontCalibriSmall.MeasureString( textUILives ).Y * uiScaleFactor ),
                                    CAP_YELLOW, 0, fontCalibriSmall.MeasureString( textUILives ) / 2, uiScaleFactor * interfaceNotifyLives.scaleAdd, SpriteEffects.None, 0 );
            }

            // combo state
            double comboUpdateTimeMillis = 600;
            // A 600 ms blink cycle whose last third is hidden: the icon shows while the blink
            // timer is above 200 ms and below 600 ms.
            double comboUpdateBlinkMillis = comboUpdateTimeMillis / 3;
            
            // While a combo-change notification runs, both timers count down and the blink timer
            // wraps back to 600 ms once it reaches zero; once the notify timer runs out it is
            // clamped to exactly zero.
            if( comboUpdateNotifyTimer > TimeSpan.Zero ) {
                comboUpdateNotifyTimer -= gameTime.ElapsedGameTime;
                comboUpdateBlinkTimer -= gameTime.ElapsedGameTime;
                if ( comboUpdateBlinkTimer.TotalMilliseconds <= 0 )
                    comboUpdateBlinkTimer = TimeSpan.FromMilliseconds( comboUpdateTimeMillis );
            } else {
                comboUpdateNotifyTimer = TimeSpan.Zero;
            }
            
            // The icon is drawn steadily when no notification runs. During one, it is drawn only
            // inside the visible window: it is hidden on the frame the timer wraps to exactly 600,
            // shown down to 200, then hidden. On the frame the notify timer first goes negative,
            // neither test holds, so the icon is skipped once before the next frame's clamp makes
            // it steady. Player.comboCounter must be a valid index into texIfCombo.
            if( comboUpdateNotifyTimer == TimeSpan.Zero || (comboUpdateNotifyTimer > TimeSpan.Zero && comboUpdateBlinkTimer.TotalMilliseconds > comboUpdateBlinkMillis && comboUpdateBlinkTimer.TotalMilliseconds < comboUpdateTimeMillis) ) {
                spriteBatch.Draw( texIfCombo[Player.comboCounter], new Vector2( safeArea.Left + 20.0f * uiScaleFactor, safeArea.Center.Y ),
                               null, Color.White, 0.0f, new Vector2( 0, texIfCombo[Player.comboCounter].Height) / 2.0f, uiScaleFactor, SpriteEffects.None, 0.0f );
            }
                    
            // During the ending phase a cell icon at half scale is drawn with a tally next to it.
            if ( levelPhase == eLevelPhase.Ending ) {
                // draw surviving cell count
                spriteBatch.Draw( texCell, new Vector2( safeArea.Center.X + 350.0f * uiScaleFactor, safeArea.Bottom - UIborderFactor.Height * uiScaleFactor - texCell.Height * ( uiScaleFactor * 0.5f )), null, Color.White,
                               0.0f, new Vector2( texCell.Width/2, 0), uiScaleFactor * 0.5f, SpriteEffects.None, 0.0f );

                int survivingCells = 0;
                // Counts the model meshes that GetMeshVisible reports as not visible; this count
                // is what the tally shows.
                for( int m = 0; m < Skud.GetModel().Meshes.Count; m++ ) {
                    if( Skud.GetMeshVisible( m ) == false )
                        survivingCells ++;
                }
                // For example, 3 counted meshes and 12 entries in skudMeshData give "03/12".
                text = survivingCells.ToString("D2") + "/" + skudMeshData.Length.ToString("D2");
                spriteBatch.DrawString( fontCalibriBig, text, new Vector2( safeArea.Center.X + 250.0f * uiScaleFactor, safeArea.Bottom + 10.0f * uiScaleFactor - fontCalibriBig.MeasureString( text ).Y * uiScaleFactor ), CAP_LIGHTORANGE,
                                0.0f, fontCalibriBig.MeasureString( text ) / 2.0f, uiScaleFactor, SpriteEffects.None, 0 );
            }

            if ( comboState == eComboState.Activated ) {
                double blinkTimeMillis = 600;
                // The timer is decremented before the visibility test and wrapped to 600 ms after
                // it, giving the same two-thirds-on pattern as the combo icon while the combo is
                // active.
                invulnerabilityBlinkTimer -= gameTime.ElapsedGameTime;
                double blinkMillis = blinkTimeMillis / 3;
                if ( invulnerabilityBlinkTimer.TotalMilliseconds > blinkMillis && invulnerabilityBlinkTimer.TotalMilliseconds < blinkTimeMillis ) {
                    text = "INVULNERABILITY";
                    spriteBatch.DrawString( fontCalibriMed, text,
                                        new Vector2( safeArea.Left + 280.0f * uiScaleFactor - UIborderFactor.X * uiScaleFactor, safeArea.Bottom - UIborderFactor.Height * uiScaleFactor - fontCalibriMed.MeasureString( text ).Y * uiScaleFactor ),
                                        CAP_YELLOW, 0, Vector2.Zero, uiScaleFactor, SpriteEffects.None, 0 );
                }
                if ( invulnerabilityBlinkTimer.TotalMilliseconds <= 0 )
                    invulnerabilityBlinkTimer = TimeSpan.FromMilliseconds( blinkTimeMillis );
            }
            }

            if ( GameState == eGameState.Continue || comboState == eComboState.Ready) {
                
                // Seconds is the seconds component of the TimeSpan, not the total, so 9.5 s shows
                // "09"; the countdown text is drawn at scale 1 rather than uiScaleFactor.
                if( GameState == eGameState.Continue && timerContinueCountDown >= TimeSpan.Zero ) {
                    
                    Color color = levelMsgColorHiLight;
                    Vector2 shadowOffset = new Vector2(1, 1);
                    
                    // Continue
                    text = "CONTINUE";
                    Vector2 origin = fontMed.MeasureString(text) / 2;
                    Vector2 shiftUp = new Vector2(0, -300);
                    // shiftUp.X is zero, so x stays at the safe-area centre; y is the text height
                    // plus 300 units scaled by viewport height over 720, so at 720 pixels high the
                    // text sits 300 pixels plus one line below the top.
                    Vector2 pos = new Vector2( safeArea.Center.X - graphicsDevice.Viewport.Width * shiftUp.X / 1280, fontMed.MeasureString(text).Y * 1.0f - graphicsDevice.Viewport.Height * shiftUp.Y / 720 );
                    // Immediate sort mode draws in call order, so the black copy offset by one
                    // pixel ends up behind the coloured text as a shadow.
                    spriteBatch.DrawString(fontMed, text, pos + shadowOffset, Color.Black, 0, origin, 1, SpriteEffects.None, 0);
                    spriteBatch.DrawString(fontMed, text, pos, color, 0, origin, 1, SpriteEffects.None, 0);

                    // Number
                    text = timerContinueCountDown.Seconds.ToString("D2");
                    origin = fontMed.MeasureString(text) / 2;
                    shiftUp = new Vector2(0, -350);
                    // The number uses the same formula with 350 instead of 300, placing it 50
                    // units below the "CONTINUE" label.
                    pos = new Vector2( safeArea.Center.X - graphicsDevice.Viewport.Width * shiftUp.X / 1280, fontMed.MeasureString(text).Y * 1.0f - graphicsDevice.Viewport.Height * shiftUp.Y / 720 );
                    spriteBatch.DrawString(fontMed, text, pos + shadowOffset, Color.Black, 0, origin, 1, SpriteEffects.None, 0);
                    spriteBatch.DrawString(fontMed, text, pos, color, 0, origin, 1, SpriteEffects.None, 0);
                }

                // The prompt appears only while the combo is ready and endLevelState is still
                // zero; its timer uses a longer 1000 ms cycle.
                if( comboState == eComboState.Ready && endLevelState == 0 ) {
                   
                    // draw area invite to combo
                    double blinkTimeMillis = 1000;
                    comboReadyButtonBlinkTimer -= gameTime.ElapsedGameTime;
                    double blinkMillis = blinkTimeMillis / 3;

                    // The button shows while the timer is between one third of the 1000 ms blink
                    // period and the full period.
                    if ( comboReadyButtonBlinkTimer.TotalMilliseconds > blinkMillis && comboReadyButtonBlinkTimer.TotalMilliseconds < blinkTimeMillis ) {
                        // With the HUD visible the button is pushed 85 units down, below the score
                        // block; without it the button sits at the plain border offset.
                        float py;
                        if ( drawUserInterface )
                            py = ( UIborderFactor.Y + 85 ) * uiScaleFactor;
                        else
                            py = UIborderFactor.Y * uiScaleFactor;

                        spriteBatch.Draw( texButtonA, new Vector2( safeArea.Left + 40.0f * uiScaleFactor, py ), null, Color.White,
                                          0.0f, new Vector2( texButtonA.Width / 2, 0 ), uiScaleFactor, SpriteEffects.None, 0.0f );
                    
                    }
                    // Wrapping after the test means the frame on which the timer reaches zero or
                    // below draws nothing, and the next cycle starts hidden at exactly 1000 ms.
                    if ( comboReadyButtonBlinkTimer.TotalMilliseconds <= 0 )
                        comboReadyButtonBlinkTimer = TimeSpan.FromMilliseconds( blinkTimeMillis );
                }
            } 
            // Ends the batch begun with SaveStateMode.SaveState, which restores the graphics
            // device state saved at Begin so later 3D drawing is not affected by the sprite
            // settings.
            spriteBatch.End();
        } // drawUI
    }
}
