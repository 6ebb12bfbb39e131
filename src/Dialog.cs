/*
 * Shows a scaled text box that opens by growing taller, types the current page one character per
 * Update, and closes by shrinking, with page text taken from a string split at ';'. Show loads new
 * text and opens the box, Update drives the animation through the state field (1 opening or
 * typing, 0 closing), and NextPage either advances a page or switches to closing. On every Update,
 * GenerateButtons scans the typed text for marker characters and builds xboxButtons. Draw paints
 * the box, the text, a blinking "Space" hint and those buttons.
 */
namespace MegaRunner
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class Dialog
    {
        public string text;
        public string draw_text;
        /// <summary>
        /// Segments of the text between ';' separators; each is typed as one page.
        /// </summary>
        private string[] pages;
        
        Texture2D tex;
        Vector2 position;
        int width;
        int height;
        /// <summary>
        /// current_page indexes pages; text_count is how many characters of that page have been
        /// appended to draw_text.
        /// </summary>
        int current_page;
        int text_count;
        public float k_width;
        public float k_height;
        public float draw_height;
        public bool IsActive;
        public bool show_next;
        public bool show_button;
        public int state;
        /// <summary>
        /// Frame counter for the blinking "Space" hint; it runs 0 to 30 and then wraps.
        /// </summary>
        int but_count;

        /// <summary>
        /// Rebuilt from scratch on every Update, so it only ever reflects the text typed so far.
        /// </summary>
        List<xboxButtons> buttons = new List<xboxButtons>();

        public Dialog(string text, Texture2D tex, float k_width, float k_height)
        {
            show_button = false;
            this.text = text;
            pages = text.Split(';');
            this.draw_text = "";
            this.k_height = k_height;
            this.k_width = k_width;
            this.tex = tex;
            draw_height = 0.01f;
            width = 440;
            height = 140;
            position = new Vector2(148, 164);
            
            // Both box dimensions use k_height, so with k_height 1.5 the box is 660 by 210.
            width = (int)(width * k_height);
            height = (int)(height * k_height);

            position.X *= k_width;
            position.Y *= k_height;
            current_page = 0;
            IsActive = false;
            text_count = 0;
            state = 1;
        }

        /// <summary>
        /// Closes and empties the dialog without re-splitting pages, so pages keeps the last text
        /// until Show is called.
        /// </summary>
        public void Init()
        {
            state = 1;
            current_page = 0;
            text = "";
            draw_height = 0.01f;
            draw_text = "";
            IsActive = false;
            text_count = 0;
            state = 1;
        }

        public void Show(string text)
        {
            this.text = text;
            pages = text.Split(';');
            draw_text = "";
            // Must be non-zero because opening only multiplies draw_height; a value of 0 would
            // never grow.
            draw_height = 10;
            current_page = 0;
            IsActive = true;
            text_count = 0;
            state = 1;
            show_next = false;
        }

        public void Update(GameTime gameTime, SpriteFont font)
        {
            // The hint is hidden from count 20 to 29 and shown from 0 to 19, a 30-Update cycle.
            but_count += 1;
            if (but_count == 20)
            {
                show_button = false;
            }
            if (but_count >= 30)
            {
                show_button = true;
                but_count = 0;
            }
            GenerateButtons(draw_text, font);
            if (state == 1)
            {
                // Grows by 25% per Update; from 10 toward 140 that takes 12 Updates (10 × 1.25^12
                // ≈ 145.5) before the next Update clamps it to exactly 140.
                if (draw_height < height)
                {
                    draw_height *= 1.25f;
                }
                else
                {
                    draw_height = height;
                    // Typing starts only once the box is fully open, and show_next is set on the
                    // Update that appends the page's last character.
                    if (text_count < pages[current_page].Length)
                    {
                        draw_text += pages[current_page][text_count];
                        text_count += 1;
                        if (text_count == pages[current_page].Length)
                        {
                            show_next = true;
                        }
                    }
                }
            }
            if (state == 0)
            {
                // Shrinks by 20% per Update and blanks the text at once; from 140 it takes 23
                // Updates to drop to 1 or below.
                if (draw_height > 1)
                {
                    draw_height *= 0.8f;
                    draw_text = "";
                }
                else
                {
                    draw_height = 0;
                    IsActive = false;
                }
            }
            
        }

        /// <summary>
        /// Advances whether or not the current page has finished typing; on the last page it starts
        /// closing instead.
        /// </summary>
        public void NextPage()
        {
            if (current_page < pages.Length - 1)
            {
                draw_text = "";
                text_count = 0;
                current_page++;
                show_next = false;
            }
            else
            {
                state = 0;
            }
        }

        public void Draw(SpriteBatch spriteBatch, SpriteFont font, SpriteFont xfont)
        {
            if (IsActive)
            {
                spriteBatch.Draw(tex, new Rectangle((int)position.X, (int)position.Y, width, (int)draw_height), new Color(255,255,255,0.8f));
                spriteBatch.DrawString(font, draw_text, position, Color.Black, 0, Vector2.Zero, k_height*0.8f, SpriteEffects.None, 1);
                // Shown only while opening or typing and after the clamp, because draw_height
                // equals height exactly only once the box is fully open.
                if (show_button && state == 1 && draw_height == height)
                {
                    spriteBatch.DrawString(font, "Space", new Vector2(position.X + width - 78 * k_width, position.Y + draw_height - 28 * k_height), Color.DarkBlue, 0, Vector2.Zero, 0.65f*k_height, SpriteEffects.None, 1);
                }
            }
            // Buttons are drawn outside the IsActive check.
            foreach (xboxButtons b in buttons)
            {
                b.Draw(spriteBatch, xfont);
            }
        }

        /// <summary>
        /// For every marker character in txt, adds a button whose position is that of the marker
        /// within the drawn text.
        /// </summary>
        public void GenerateButtons(string txt, SpriteFont font)
        {
            buttons.Clear();
            string[] lines = txt.Split('\n');
            int i = -1;
            Vector2 pos = Vector2.Zero;
            foreach(string p in lines)
            {
                for(int n = 0; n < p.Length; n++)
                {
                    if (p.Substring(n, 1) == "@")
                    {
                        // The width of the prefix is scaled by k_height * 0.8, the same scale Draw
                        // uses for the text; a 50-pixel prefix at k_height 1 gives position.X +
                        // 40.
                        pos.X = position.X + font.MeasureString(p.Substring(0, n)).X*k_height*0.8f;
                        pos.Y = position.Y + i * font.LineSpacing*k_height*0.8f;
                        buttons.Add(new xboxButtons("'", pos, k_width, k_height));
                    }
                    if (p.Substring(n, 1) == "#")
                    {
                        pos.X = position.X + font.MeasureString(p.Substring(0, n)).X * k_height * 0.8f;
                        pos.Y = position.Y + i * font.LineSpacing * k_height * 0.8f;
                        buttons.Add(new xboxButtons(")", pos, k_width, k_height));
                    }
                    if (p.Substring(n, 1) == "$")
                    {
                        pos.X = position.X + font.MeasureString(p.Substring(0, n)).X * k_height * 0.8f;
                        pos.Y = position.Y + i * font.LineSpacing * k_height * 0.8f;
                        buttons.Add(new xboxButtons("&", pos, k_width, k_height));
                    }
                    if (p.Substring(n, 1) == "%")
                    {
                        pos.X = position.X + font.MeasureString(p.Substring(0, n)).X * k_height * 0.8f;
                        pos.Y = position.Y + i * font.LineSpacing * k_height * 0.8f;
                        buttons.Add(new xboxButtons("(", pos, k_width, k_height));
                    }
                    if (p.Substring(n, 1) == "^")
                    {
                        pos.X = position.X + font.MeasureString(p.Substring(0, n)).X * k_height * 0.8f;
                        pos.Y = position.Y + i * font.LineSpacing * k_height * 0.8f;
                        buttons.Add(new xboxButtons(" ", pos, k_width, k_height));
                    }
                    if (p.Substring(n, 1) == "&")
                    {
                        pos.X = position.X + font.MeasureString(p.Substring(0, n)).X * k_height * 0.8f;
                        pos.Y = position.Y + i * font.LineSpacing * k_height * 0.8f;
                        buttons.Add(new xboxButtons("\"", pos, k_width, k_height));
                    }
                }
                i++;
            }

        }
    }

    class xboxButtons
    {
        public string text;
        public Vector2 position;
        private float k_width;
        private float k_height;

        public xboxButtons(string text, Vector2 pos, float k_width, float k_height)
        {
            this.text = text;
            position = pos;
            this.k_width = k_width;
            this.k_height = k_height;
        }

        public void Draw(SpriteBatch spriteBatch, SpriteFont font)
        {
            // These two glyphs are drawn smaller (0.25 instead of 0.35) and shifted 5 scaled
            // pixels left and down.
            if (text == " " || text == "\"")
            {
                spriteBatch.DrawString(font, text, position + new Vector2(-5 * k_width, 5 * k_height), Color.White, 0, Vector2.Zero, 0.25f * k_height, SpriteEffects.None, 1);
            }
            else
            {
                spriteBatch.DrawString(font, text, position, Color.White, 0, Vector2.Zero, 0.35f * k_height, SpriteEffects.None, 1);
            }
        }
    }
}
