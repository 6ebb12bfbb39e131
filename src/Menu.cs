/*
 * Runs a vertical menu that fades and slides in while IsActive is true and fades out when it is
 * false. Update tracks activation changes, the selected string, the slide offset, the fade and an
 * input cooldown. Next and Prev move the selection only when that cooldown has run out. Draw
 * renders a header, the items (the selected one in gold) and free-placed extra texts, all scaled
 * and using the same fade.
 */
namespace MegaRunner
{
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    class Menu
    {
        public int selected_index;
        public int pause;
        private Vector2 position;
        private Vector2 draw_position;
        private float alpha;
        public bool IsActive;
        public bool PreIsActive;
        public string header;
        /// <summary>
        /// Item strings, indexed by selected_index.
        /// </summary>
        List<string> Items = new List<string>();
        /// <summary>
        /// advText, advPos and advColor are parallel lists kept in step by AddText.
        /// </summary>
        List<string> advText = new List<string>();
        List<Vector2> advPos = new List<Vector2>();
        List<Color> advColor = new List<Color>();
        public string selected = "";

        public Menu(Vector2 position)
        {
            selected_index = 0;
            this.position = position;
            draw_position = position;
            IsActive = PreIsActive = false;
            alpha = 0;
            header = "";
        }
        public void SetHeader(string text)
        {
            header = text;
        }

        public void AddItem(string text)
        {
            Items.Add(text);
        }

        /// <summary>
        /// Resets the items and the selection only; texts added with AddText remain.
        /// </summary>
        public void Clear()
        {
            Items.Clear();
            selected_index = 0;
        }

        public void AddText(string text, Vector2 pos, Color color)
        {
            advText.Add(text);
            advPos.Add(pos);
            advColor.Add(color);
        }

        public void Update(GameTime gameTime)
        {
            // On any change of IsActive, either on or off, the selection goes back to the first
            // item.
            if (PreIsActive != IsActive)
            {
                selected_index = 0;
            }
            PreIsActive = IsActive;
            // Items is indexed directly, so Update needs at least one item.
            selected = Items[selected_index];
            // Computed from the previous alpha; at full fade the menu sits 100 units right of
            // position.
            draw_position = position + new Vector2(100 * alpha, 0);
            if (IsActive && alpha < 1)
            {
                // At steps of 0.05, a full fade in or out takes about 20 Updates.
                alpha += 0.05f;
            }
            if (!IsActive && alpha > 0)
            {
                alpha -= 0.05f;
            }
            if (pause > 0)
            {
                pause--;
            }
        }

        public void Next()
        {
            // The move needs pause at 0, but every call resets pause to 14. If Next is called on
            // every frame while a key is held, pause is reset before it reaches 0, so the
            // selection moves once per press.
            if (selected_index < Items.Count - 1 && pause == 0)
            {
                selected_index++;
            }
            pause = 14;
        }

        public void Prev()
        {
            if (selected_index > 0 && pause == 0)
            {
                selected_index--;
            }
            pause = 14;
        }

        public void Draw(SpriteBatch spriteBatch, SpriteFont font, float k_height, float k_width)
        {
            int t = 0;
            // The header sits 50 scaled units above the first item and uses its colour with the
            // menu's alpha.
            spriteBatch.DrawString(font, header, draw_position * new Vector2(k_width, k_height)+new Vector2(0,-50*k_height), new Color(Color.Lime.R, Color.Lime.G, Color.Lime.B, alpha), 0, Vector2.Zero, k_height * 1.4f, SpriteEffects.None, 1);
            foreach (string p in Items)
            {
                if (selected_index == t)
                {
                    // Items are spaced 50 scaled units apart; the selected one is gold.
                    spriteBatch.DrawString(font, p, draw_position * new Vector2(k_width, k_height) + new Vector2(0, t * 50 * k_height), new Color(Color.Gold.R, Color.Gold.G, Color.Gold.B, alpha), 0, Vector2.Zero, k_height * 1.4f, SpriteEffects.None, 1);
                }
                else
                {
                    spriteBatch.DrawString(font, p, draw_position * new Vector2(k_width, k_height) + new Vector2(0, t * 50 * k_height), new Color(255,255,255, alpha), 0, Vector2.Zero, k_height * 1.4f, SpriteEffects.None, 1);
                }
                t++;
            }
            for (int a = 0; a < advText.Count; a++)
            {
                // Extra texts use their own stored positions, which are scaled but not slid, while
                // still fading with alpha.
                spriteBatch.DrawString(font, advText[a], advPos[a] * new Vector2(k_width, k_height), new Color(advColor[a].R, advColor[a].G, advColor[a].B, alpha), 0, Vector2.Zero, k_height * 1.4f, SpriteEffects.None, 1);
            }
        }
    }
}
