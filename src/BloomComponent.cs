using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MegaRunner
{
    /// <summary>
    /// Bloom post-process. BeginDraw sends the following drawing into a scene render target; Draw
    /// then keeps what is brighter than the threshold, blurs it at half size (horizontally, then
    /// vertically) and draws the glow plus the scene onto the back buffer.
    /// </summary>
    public class BloomComponent : DrawableGameComponent
    {
        SpriteBatch spriteBatch;

        Effect bloomExtractEffect;
        Effect bloomCombineEffect;
        Effect gaussianBlurEffect;

        RenderTarget2D sceneRenderTarget;
        RenderTarget2D renderTarget1;
        RenderTarget2D renderTarget2;

        BloomSettings settings = BloomSettings.PresetSettings[0];

        public BloomSettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        public BloomComponent(Game game)
            : base(game)
        {
            if (game == null)
                throw new ArgumentNullException("game");
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            bloomExtractEffect = Game.Content.Load<Effect>("BloomExtract");
            bloomCombineEffect = Game.Content.Load<Effect>("BloomCombine");
            gaussianBlurEffect = Game.Content.Load<Effect>("GaussianBlur");

            CreateRenderTargets();
        }

        protected override void UnloadContent()
        {
            DisposeRenderTargets();
            spriteBatch.Dispose();
        }

        // The scene target matches the back buffer; the two blur targets are half its size.
        void CreateRenderTargets()
        {
            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;

            sceneRenderTarget = new RenderTarget2D(GraphicsDevice, width, height, false,
                pp.BackBufferFormat, pp.DepthStencilFormat, pp.MultiSampleCount,
                RenderTargetUsage.DiscardContents);

            width = Math.Max(1, width / 2);
            height = Math.Max(1, height / 2);
            renderTarget1 = new RenderTarget2D(GraphicsDevice, width, height, false,
                pp.BackBufferFormat, DepthFormat.None);
            renderTarget2 = new RenderTarget2D(GraphicsDevice, width, height, false,
                pp.BackBufferFormat, DepthFormat.None);
        }

        void DisposeRenderTargets()
        {
            sceneRenderTarget.Dispose();
            renderTarget1.Dispose();
            renderTarget2.Dispose();
        }

        /// <summary>
        /// Call before drawing the scene: the drawing goes into the bloom's scene target.
        /// </summary>
        public void BeginDraw()
        {
            if (Visible)
            {
                // The back buffer may have been resized (resolution option): follow it.
                PresentationParameters pp = GraphicsDevice.PresentationParameters;
                if (sceneRenderTarget.Width != pp.BackBufferWidth || sceneRenderTarget.Height != pp.BackBufferHeight)
                {
                    DisposeRenderTargets();
                    CreateRenderTargets();
                }
                GraphicsDevice.SetRenderTarget(sceneRenderTarget);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice.SamplerStates[1] = SamplerState.LinearClamp;

            // 1. Keep only what is brighter than the threshold.
            bloomExtractEffect.Parameters["BloomThreshold"].SetValue(Settings.BloomThreshold);
            DrawFullscreenQuad(sceneRenderTarget, renderTarget1, bloomExtractEffect);

            // 2. and 3. Blur it horizontally, then vertically.
            SetBlurEffectParameters(1.0f / renderTarget1.Width, 0);
            DrawFullscreenQuad(renderTarget1, renderTarget2, gaussianBlurEffect);
            SetBlurEffectParameters(0, 1.0f / renderTarget1.Height);
            DrawFullscreenQuad(renderTarget2, renderTarget1, gaussianBlurEffect);

            // 4. Glow plus scene onto the back buffer. The scene goes through the effect's own
            // texture parameter: MonoGame's pass overwrites GraphicsDevice.Textures[1] with it.
            GraphicsDevice.SetRenderTarget(null);
            EffectParameterCollection parameters = bloomCombineEffect.Parameters;
            parameters["BloomIntensity"].SetValue(Settings.BloomIntensity);
            parameters["BaseIntensity"].SetValue(Settings.BaseIntensity);
            parameters["BloomSaturation"].SetValue(Settings.BloomSaturation);
            parameters["BaseSaturation"].SetValue(Settings.BaseSaturation);
            parameters["BaseTexture"].SetValue(sceneRenderTarget);

            Viewport viewport = GraphicsDevice.Viewport;
            DrawFullscreenQuad(renderTarget1, viewport.Width, viewport.Height, bloomCombineEffect);
        }

        void DrawFullscreenQuad(Texture2D texture, RenderTarget2D renderTarget, Effect effect)
        {
            GraphicsDevice.SetRenderTarget(renderTarget);
            DrawFullscreenQuad(texture, renderTarget.Width, renderTarget.Height, effect);
        }

        void DrawFullscreenQuad(Texture2D texture, int width, int height, Effect effect)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, effect);
            spriteBatch.Draw(texture, new Rectangle(0, 0, width, height), Color.White);
            spriteBatch.End();
        }

        // Fills the blur's 15 taps: the centre, then pairs on both sides along (dx, dy), weighted
        // by a gaussian of BlurAmount and normalised to sum to one.
        void SetBlurEffectParameters(float dx, float dy)
        {
            EffectParameter weightsParameter = gaussianBlurEffect.Parameters["SampleWeights"];
            EffectParameter offsetsParameter = gaussianBlurEffect.Parameters["SampleOffsets"];
            int sampleCount = weightsParameter.Elements.Count;

            float[] sampleWeights = new float[sampleCount];
            Vector2[] sampleOffsets = new Vector2[sampleCount];

            sampleWeights[0] = ComputeGaussian(0);
            sampleOffsets[0] = Vector2.Zero;
            float totalWeights = sampleWeights[0];

            for (int i = 0; i < sampleCount / 2; i++)
            {
                float weight = ComputeGaussian(i + 1);
                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;
                totalWeights += weight * 2;

                // Reading between two texels lets linear filtering average them in one tap.
                Vector2 delta = new Vector2(dx, dy) * (i * 2 + 1.5f);
                sampleOffsets[i * 2 + 1] = delta;
                sampleOffsets[i * 2 + 2] = -delta;
            }

            for (int i = 0; i < sampleWeights.Length; i++)
                sampleWeights[i] /= totalWeights;

            weightsParameter.SetValue(sampleWeights);
            offsetsParameter.SetValue(sampleOffsets);
        }

        float ComputeGaussian(float n)
        {
            // Unscaled: SetBlurEffectParameters normalises the weights.
            float theta = Settings.BlurAmount;
            return (float)Math.Exp(-(n * n) / (2 * theta * theta));
        }
    }
}
