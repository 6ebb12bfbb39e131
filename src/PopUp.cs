/*
 * Shows a text box that unrolls vertically, types out its text one character per update, and rolls
 * back up when hidden. Each Show variant sets a fixed size and screen position and sets state to
 * 1. Each Update first rebuilds controller-button icons from draw_text, then either grows
 * drawHeight or reveals one more character; after Hide sets state to 0, it shrinks drawHeight
 * until IsActive turns false. Draw renders the box, the text and the icons from this shared state,
 * so icons appear only after an Update has run.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace MegaRunner
{            
    class PopUp
    {
        public string text;
        /// <summary>
        /// The prefix of text revealed so far; Draw shows it and GenerateButtons scans it for
        /// markers.
        /// </summary>
        public string draw_text;
	    private Vector2 position;
        public bool IsActive;
        private Texture2D tex;
        private int width;
        private int height;
        private int textCount;
        /// <summary>
        /// 1 while opening or open, 0 while closing; the Show variants set 1 and Hide sets 0.
        /// </summary>
        private int state;
        /// <summary>
        /// The current drawn box height, which grows toward height and shrinks toward 0; text is
        /// drawn only once it reaches height.
        /// </summary>
        private float drawHeight;
        /// <summary>
        /// Scale factors applied to the base layout values; k_height also scales the text and the
        /// icon offsets.
        /// </summary>
        private float k_height;
        private float k_width;
        private List<xboxButtons> buttons = new List<xboxButtons>();

        public PopUp(Texture2D tex)
        {
           this.tex = tex;
        }        

        /// <summary>
        /// Base size 1024x140 at (128, 508) is scaled by k_width and k_height, so k = 0.5 gives
        /// 512x70 at (64, 254); the box starts 10 high with no text revealed.
        /// </summary>
        public void Show(Vector2 position, string text, float k_width, float k_height)
        {
            this.text = text;
            this.IsActive = true;
            this.width = 1024;
            this.height = 140;

            this.position = new Vector2(128, 508);

            this.drawHeight = 10;
            this.state = 1;
            this.textCount = 0;
            this.draw_text = "";
            this.k_height = k_height;
            this.k_width = k_width;

            this.width = (int)(this.width * k_width);
            this.height = (int)(this.height * k_height);
            this.position.X *= k_width;
            this.position.Y *= k_height;
        }

        /// <summary>
        /// A larger box with the whole text revealed at once; drawHeight starts at the unscaled
        /// 640, so with k_height below 1 the next Update clamps it down to height.
        /// </summary>
        public void EditorShow(Vector2 position, string text, float k_width, float k_height)
        {
            this.text = text;
            this.IsActive = true;
            this.width = 1024;
            this.height = 640;

            this.position = new Vector2(128, 72);

            this.drawHeight = 640;
            this.state = 1;
            this.textCount = text.Length;
            this.draw_text = text;
            this.k_height = k_height;
            this.k_width = k_width;

            this.width = (int)(this.width * k_width);
            this.height = (int)(this.height * k_height);
            this.position.X *= k_width;
            this.position.Y *= k_height;
        }

        /// <summary>
        /// Keeps the k_width and k_height from an earlier call and uses a fixed, unscaled size and
        /// position; the height argument only sets the starting drawHeight, and the text is shown
        /// in full at once.
        /// </summary>
        public void Show(Vector2 position, int width, int height, string text, bool running, float k_width, float k_height)
        {
            this.text = text;
            this.IsActive = true;
            this.width = 1014;
            this.height = 140;

            this.position = new Vector2(133, 498);

            this.drawHeight = height;
            this.state = 1;
            this.textCount = text.Length;
            this.draw_text = text;          
        }

        /// <summary>
        /// Starts closing; later Updates shrink the box and then clear IsActive.
        /// </summary>
        public void Hide()
        {
            this.state = 0;
        }

        /// <summary>
        /// Places an icon at each marker character: X is the width of the line's text before the
        /// marker and Y comes from the line index, both multiplied by k_height * 0.8 to match the
        /// text scale.
        /// </summary>
        public void GenerateButtons(string txt, SpriteFont font)
        {
            buttons.Clear();
            string[] lines = txt.Split('\n');
            // Starts at -1, so icons on the first line sit one scaled line spacing above position.
            int h = -1;
            Vector2 pos = Vector2.Zero;


            foreach (string f in lines)
            {
                for (int l = 0; l < f.Length; l++)
                {
                    // Each of the six markers maps to its own one-character string for
                    // xboxButtons; a line with no markers adds no icons.
                    if (f.Substring(l, 1) == "@")
                    {
                        pos.X = position.X + font.MeasureString(f.Substring(0, l)).X * k_height * 0.8f;
                        pos.Y = position.Y + h * font.LineSpacing * k_height * 0.8f;
                        buttons.Add(new xboxButtons("'", pos, k_width, k_height));
                    }

                    if (f.Substring(l, 1) == "#")
                    {
                        pos.X = position.X + font.MeasureString(f.Substring(0, l)).X * k_height * 0.8f;
                        pos.Y = position.Y + h * font.LineSpacing * k_height * 0.8f;
                        buttons.Add(new xboxButtons(")", pos, k_width, k_height));
                    }

                    if (f.Substring(l, 1) == "$")
                    {
                        pos.X = position.X + font.MeasureString(f.Substring(0, l)).X * k_height * 0.8f;
                        pos.Y = position.Y + h * font.LineSpacing * k_height * 0.8f;
                        buttons.Add(new xboxButtons("&", pos, k_width, k_height));
                    }

                    if (f.Substring(l, 1) == "%")
                    {
                        pos.X = position.X + font.MeasureString(f.Substring(0, l)).X * k_height * 0.8f;
                        pos.Y = position.Y + h * font.LineSpacing * k_height * 0.8f;
                        buttons.Add(new xboxButtons("(", pos, k_width, k_height));
                    }

                    if (f.Substring(l, 1) == "^")
                    {
                        pos.X = position.X + font.MeasureString(f.Substring(0, l)).X * k_height * 0.8f;
                        pos.Y = position.Y + h * font.LineSpacing * k_height * 0.8f;
                        buttons.Add(new xboxButtons(" ", pos, k_width, k_height));
                    }

                    if (f.Substring(l, 1) == "&")
                    {
                        pos.X = position.X + font.MeasureString(f.Substring(0, l)).X * k_height * 0.8f;
                        pos.Y = position.Y + h * font.LineSpacing * k_height * 0.8f;
                        buttons.Add(new xboxButtons("\"", pos, k_width, k_height));
                    }
                }
                h++;
            }
        }

        public void Update(GameTime gameTime, SpriteFont font)
        {
            // Rebuilt on every update because draw_text gains a character per update while
            // opening.
            GenerateButtons(draw_text, font);

            if (state == 1)
            {
                if (drawHeight < height)
                {
                    // Grows 25% per update; from Show's starting 10 with k_height = 1 it passes
                    // 140 after 12 updates (10 * 1.25^12 ≈ 145.5), and the next update clamps it.
                    drawHeight *= 1.25f;
                }
                else
                {
                    drawHeight = height;
                    if (textCount < text.Length)
                    {
                        // Reveals one character per update, so a 60-character text takes 60
                        // updates after the box opens.
                        draw_text += text[textCount];
                        textCount++;
                    }
                }
            }

            if (state == 0)
            {
                if (drawHeight > 1)
                {
                    // Shrinks 20% per update; the icons just rebuilt are dropped so none draw
                    // while closing.
                    drawHeight *= 0.8f;
                    buttons.Clear();
                }
                else
                {
                    // Once at or below 1, the height snaps to 0 and the popup deactivates.
                    drawHeight = 0;
                    IsActive = false;
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch, SpriteFont font, SpriteFont xfont)
        {
            // Opens its own batch, so this must be called while no other Begin on spriteBatch is
            // pending.
            spriteBatch.Begin();

            // The box height follows drawHeight so it animates, tinted white with alpha 0.8.
            spriteBatch.Draw(tex, new Rectangle((int)position.X, (int)position.Y, width, (int)drawHeight), new Color(255, 255, 255, .8f));
            // Text and its trailing underscore cursor appear only once the box is fully open.
            if (drawHeight >= height)
            {
                // Text is scaled by k_height * 0.8, the factor GenerateButtons applies to its icon
                // positions.
                spriteBatch.DrawString(font, draw_text + "_", position, Color.Black, 0, Vector2.Zero, k_height * 0.8f, SpriteEffects.None, 1);
            }
            // Icons are drawn after the text, so they sit on top of it.
            foreach(xboxButtons b in buttons)
            {
                b.Draw(spriteBatch, xfont);
            }
                spriteBatch.End();
        }

        /// <summary>
        /// Word-wraps text by adding a newline before any word that would push the current line
        /// past width, measured at the font's unscaled size; each word keeps a trailing space, so
        /// the result ends with a space.
        /// </summary>
        private string parseText(string text, SpriteFont font)
        {
            string line = string.Empty;
            string returnString = string.Empty;
            string[] wordArray = text.Split(' ');

            foreach (string word in wordArray)
            {
                if (font.MeasureString(line + word).Length() > width)
                {
                    returnString = returnString + line + '\n';
                    line = string.Empty;
                }

                line = line + word + ' ';
            }

            return returnString + line;
        }
    }
}
