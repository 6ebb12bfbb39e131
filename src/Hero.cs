/*
 * Simulates and draws the player character. Each Update moves the hero horizontally, resolves wall
 * contacts, applies any jump impulse, asks the level for platforms, lest, ropes, skoba and lifts,
 * integrates vertical motion and picks the mesh to draw. DoJump and DoSmallJump only set
 * jump_count and gravity, and later Updates turn those into motion. Every level query returns a
 * Vector2 whose X at or below -1000 means nothing was found. Death, from Kill or CheckDead,
 * reverses horizontal velocity, starts a bounce and switches off all collision, so the hero drifts
 * away.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;

namespace MegaRunner
{
    public class Hero
    {
        public Vector3 position;
        /// <summary>
        /// Mirror of position, recomputed each Update: Y is negated in horizontal levels and X is
        /// negated in vertical ones.
        /// </summary>
        public Vector3 Phantomposition;
        public Vector3 origin;
        public BoundingBox bbox;
        public FrameModel mesh;
        public FrameModel mesh_jump;
        public FrameModel mesh_lest;
        public FrameModel mesh_stand;
        public FrameModel mesh_skoba;
        /// <summary>
        /// Chosen from the other meshes at the end of each simulated Update. It stays null until
        /// the first such Update, and Draw and DrawPhantom both read it.
        /// </summary>
        public FrameModel draw_mesh;
        public Level level;
        /// <summary>
        /// A 5 degree yaw toward the last horizontal direction of travel. It is kept unchanged
        /// while velocity.X is exactly zero.
        /// </summary>
        private Matrix moveRotation = Matrix.Identity;
        public bool preOnLest;
        public bool OnLest;
        public bool OnRope;
        public bool OnGround;
        public bool OnPlatform;
        public bool OnSkoba;
        public bool falling;
        public bool moving;
        public bool hanging;
        public bool dead;
        public bool comp;
        public int collectCount = 0;
        public int kirkaCount = 0;
        public int dynamiteCount = 0;
        public int skobaCount = 0;
        public Vector2 velocity;
        public float gravity;
        public float lest_speed;
        /// <summary>
        /// Size passed to Draw. It grows by 2 per frame up to 50 while comp is false and the hero
        /// is alive, and shrinks by 2 down to 0 while comp is true.
        /// </summary>
        public float scale_count;
        /// <summary>
        /// Remaining frames of jump impulse. Each Update decrements it and then adds jump_count *
        /// 0.022 to velocity.Y, so a count of 10 adds 0.022 * (9 + 8 + ... + 0) = 0.99 in total.
        /// While it is nonzero, platform, lift, rope and skoba snapping are refused.
        /// </summary>
        public int jump_count;
        /// <summary>
        /// Frames during which rope grabbing is refused; decremented once per simulated frame.
        /// </summary>
        public int NotRopeCount;
        public FrameModel mesh_rope;
        public Vector3 previousPosition;
        /// <summary>
        /// Selects skin and jump height: 0 draws with heroskin and jumps higher, any other value
        /// draws with heroskin2.
        /// </summary>
        public int type;
        Texture2D heroskin;
        Texture2D heroskin2;
        Texture2D heroskin3;
        public Hero(Level level, int type, Texture2D heroskin, Texture2D heroskin2, Texture2D heroskin3)
        {
            this.level = level;
            this.OnLest = this.OnRope = this.OnGround = false;
            moveRotation = Matrix.Identity;
            collectCount = 0;
            kirkaCount = 0;
            dynamiteCount = 0;
            this.heroskin = heroskin;
            this.heroskin2 = heroskin2;
            this.heroskin3 = heroskin3;
            this.type = type;
        }

        public void SwitchType()
        {
            // Any value other than 0, including 1, becomes 0.
            if(type==0)type = 1;else type = 0;
        }

        public void Update(GameTime gametime, int isLevelVertical)
        {
            // Nothing moves, and the phantom is not updated, while level.preShow is set.
            if(!level.preShow)
            {
                Phantomposition = position;
                if (isLevelVertical == 0)
                {
                    Phantomposition.Y = -position.Y;
                }
                else
                {
                    Phantomposition.X = -position.X;
                }
                // Z is pinned before previousPosition is captured, so an editor-mode restore keeps
                // it.
                this.position.Z = 0.2f;
                if (!comp && !dead && scale_count < 50) scale_count += 2;
                if (!dead && comp && scale_count > 0) scale_count -= 2;
            
                // While comp is set the simulation freezes: animations, skobaCount, position and
                // flags all stop, and only scale_count changes.
                if (!comp)
                {
                    // Counts down every simulated frame with no floor; CheckSkoba grabs only once
                    // it is at or below zero.
                    skobaCount--;
                    mesh.Update(gametime);
                    mesh_jump.Update(gametime);
                    mesh_lest.Update(gametime);
                    mesh_stand.Update(gametime);
                    mesh_rope.Update(gametime);
                    mesh_skoba.Update(gametime);
                    previousPosition = position;
                    position.X += velocity.X;
                    // While alive, horizontal speed decays to 70% per frame. Once dead it grows by
                    // 2% per frame instead, and gravity strengthens by 0.005 per frame without
                    // limit.
                    if (!dead) velocity.X *= 0.7f;
                    mesh.speed = Math.Abs(velocity.X) * 2;
                    mesh_rope.speed = Math.Abs(velocity.X) * 1.2f;
                    if (dead) { velocity.X *= 1.02f; gravity -= 0.005f; }
                    if (velocity.X > 0) moveRotation = Matrix.CreateRotationY(MathHelper.ToRadians(5));
                    if (velocity.X < 0) moveRotation = Matrix.CreateRotationY(MathHelper.ToRadians(-5));
                    // Wall resolution uses the position after the X step and before any vertical
                    // change.
                    if (!dead) CollisionX2();
                    if (jump_count > 0)
                    {
                        jump_count--;
                        // The impulse is added before the contact checks, so CheckPlatform and
                        // CheckLift, which need velocity.Y <= 0, ignore platforms while the hero
                        // rises.
                        velocity.Y += jump_count * 0.022f;
                    }
                    // Keeps last frame's lest contact so that entering a lest can be detected
                    // below.
                    preOnLest = OnLest;
                    // Order matters here. CheckPlatform clears OnPlatform and CheckLift can only
                    // set it, so a lift counts as a platform. CheckRope2 and CheckSkoba can
                    // overwrite a position.Y snapped by the earlier checks.
                    if(!dead) CheckPlatform();
                    if (!dead) CheckLest();
                    if (!dead) CheckRope2();
                    if (!dead) CheckSkoba();
                    if (!dead) CheckLift();
                    // A jump in progress overrides a lest contact.
                    if (jump_count > 0) OnLest = false;
                    if (NotRopeCount > 0) NotRopeCount--;

                    // On entering a lest while airborne, a near-zero lest_speed does not hold the
                    // hero. Otherwise the jump and all vertical motion are cancelled.
                    if (!preOnLest && OnLest)
                    {
                        if (Math.Abs(lest_speed) < 0.001f && !OnGround)
                        {
                            OnLest = false;
                        }
                        else
                        {
                            jump_count = 0;
                            gravity = 0;
                            velocity.Y = 0;
                        }
                    }


                    // Free motion: gravity feeds velocity.Y, the hero moves, and CollisionY may
                    // set OnGround and reset gravity before velocity.Y is damped by 0.8. With
                    // gravity capped near -0.15, speed settles at 4 * -0.15 = -0.6 per frame.
                    if (!OnLest)
                    {
                        lest_speed = 0;
                        velocity.Y += gravity;
                        position.Y += velocity.Y;
                        OnGround = false;
                        if (!dead) CollisionY();
                        velocity.Y *= 0.8f;
                    }


                    // On a lest, vertical motion comes only from lest_speed, which decays by 0.8
                    // per frame, while gravity and velocity.Y are held at zero.
                    if (OnLest)
                    {
                        OnGround = false;
                        lest_speed *= 0.8f;
                        position.Y += lest_speed;
                        if (!dead) CollisionY();
                        gravity = 0;
                        velocity.Y = 0;
                    }

                    if (!dead) CheckDead();

                    mesh_lest.speed = Math.Abs(lest_speed);

                    // Later assignments win, so the priority from highest is: standing (on ground,
                    // off lest, speed under 0.05), platform, skoba, rope, lest or jump, then the
                    // running mesh.
                    draw_mesh = mesh;
                    if (!OnGround && !OnLest) draw_mesh = mesh_jump;
                    if (!OnGround && OnLest) draw_mesh = mesh_lest;
                    if (OnRope) draw_mesh = mesh_rope;
                    if (OnSkoba) draw_mesh = mesh_skoba;
                    if (OnPlatform) draw_mesh = mesh;
                    if (Math.Abs(velocity.X) < 0.05f && OnGround && !OnLest) draw_mesh = mesh_stand;
                    // In editor mode this frame's movement is undone, while flags and animations
                    // still update.
                    if (level.editor_mode)
                    {
                        position = previousPosition;
                    }
                }
            }
        }

        /// <summary>
        /// Starts the death sequence unless comp is set: two particle bursts, the death sound at
        /// pitch -1, reversed horizontal velocity and a 10-frame bounce through jump_count.
        /// </summary>
        public void Kill()
        {
            if (!comp)
            {
                level.pm.Cubum(position, 10, 1, 0, 360, 20, 1, 2, 0.6f);
                level.pm.Cubum(position, 14, 3, 0, 360, 20, 1, 2, 0.4f);
                level.deadInstance.Volume = level.soundvolume;
                level.deadInstance.Pitch = -1;
                level.deadInstance.Play();
                velocity.X = -velocity.X;
                gravity = 0;
                jump_count = 10;
                dead = true;
            }
        }

        /// <summary>
        /// Produces the same effects as Kill, but only on the frame when level.GetDead first
        /// reports death. dead is reassigned from the level on every call, and Update stops calling
        /// this once dead is true.
        /// </summary>
        public void CheckDead()
        {
            bool previous = dead;
            dead = level.GetDead(position);
            if (!previous && dead)
            {
                level.pm.Cubum(position, 10, 1, 0, 360, 20, 1, 2, 0.6f);
                level.pm.Cubum(position, 14, 3, 0, 360, 20, 1, 2, 0.4f);
                level.deadInstance.Volume = level.soundvolume;
                level.deadInstance.Pitch = -1;
                level.deadInstance.Play();
                velocity.X = -velocity.X;
                gravity = 0;
                jump_count = 10;
            }
        }

        /// <summary>
        /// Probes 1.2 units below the hero. The hero lands only when not jumping or rising, off
        /// lest and rope, and more than 1.0 above the platform, and is then snapped to 1.5 above
        /// it. For example, platform.Y = 3 needs position.Y &gt; 4 and sets it to 4.5.
        /// </summary>
        public void CheckPlatform()
        {
            OnPlatform = false;
            Vector2 platform = level.GetPlatform(position + new Vector3(0, -1.2f, 0));            
            if (platform.X > -1000 && !OnLest && !OnRope && jump_count == 0 && velocity.Y <= 0&& position.Y-1.0f > platform.Y)
            {                
                level.SetHeroOn(position + new Vector3(0, -1.2f, 0));
                OnPlatform = true;
                gravity = 0;
                position.Y = platform.Y + 1.5f;
                velocity.Y = 0;
            }
        }

        /// <summary>
        /// Uses the same landing test and snap as CheckPlatform but never clears OnPlatform, so it
        /// has to run after CheckPlatform.
        /// </summary>
        public void CheckLift()
        {
            Vector2 platform = level.GetLift(position + new Vector3(0, -1.2f, 0));
            if (platform.X > -1000 && !OnLest && !OnRope && jump_count == 0 && velocity.Y <= 0 && position.Y - 1.0f > platform.Y)
            {
                level.SetHeroOn(position + new Vector3(0, -1.2f, 0));
                OnPlatform = true;
                gravity = 0;
                position.Y = platform.Y + 1.5f;
                velocity.Y = 0;
            }
        }

        /// <summary>
        /// Records contact only; lest_speed is left unchanged.
        /// </summary>
        public void CheckLest()
        {
            OnLest = false;
            if (level.GetLest(position).X > -1000) OnLest = true;
        }

        /// <summary>
        /// Hangs the hero at the rope height found at its own position; Update calls CheckRope2
        /// instead.
        /// </summary>
        public void CheckRope()
        {
            OnRope = false;
            Vector2 rope = level.GetRope(position);
            if (rope.X > -1000 && jump_count == 0&&NotRopeCount==0)
            {
                OnRope = true;
                gravity = 0;
                position.Y = rope.Y;
                velocity.Y = 0;
            }
        }

        /// <summary>
        /// Grabs only while gravity is below -0.02, the grounded value set by CollisionY, so at
        /// least one airborne frame must pass first. Holding sets gravity to -0.021, which is still
        /// under the threshold, so the grip repeats every frame. The animation frame turns toward
        /// the skoba's side.
        /// </summary>
        public void CheckSkoba()
        {
            OnSkoba = false;
            Vector2 skoba = level.GetSkoba(position);
            if (skoba.X > -1000 && jump_count == 0 && gravity<-0.02f&&skobaCount<=0)
            {
                OnSkoba = true;
                gravity = -0.021f;
                position.Y = skoba.Y;
                velocity.Y = 0;
                if (skoba.X > position.X) mesh_skoba.SetFrame(1);else
                mesh_skoba.SetFrame(0);
            }
        }

        /// <summary>
        /// Probes 1 unit above the hero and hangs it 1.2 below the rope line.
        /// </summary>
        public void CheckRope2()
        {
            OnRope = false;
            Vector2 rope = level.GetRope(position + new Vector3(0, 1, 0));
            if (rope.X > -1000 &&  jump_count == 0 && NotRopeCount == 0)
            {
                OnRope = true;
                gravity = 0;
                position.Y = rope.Y-1.2f;
                velocity.Y = 0;
            }
        }

        /// <summary>
        /// Pushes the hero out of an overlapped block along X, treating the hero as 0.81 half-wide
        /// and blocks as 1.0 half-wide. For example, block.X = 5 and position.X = 4 give an overlap
        /// of 4.81 - 4 = 0.81, so position.X becomes 3.19, touching the block edge at 4. Equal X
        /// values move nothing.
        /// </summary>
        public void CollisionX()
        {
            Vector2 block = level.GetBlock(position);
            if (block.X > -1000)
            {
                if (position.X < block.X) { position.X -= ((position.X + 0.81f) - (block.X - 1.0f)); velocity.X = 0; }
                if (position.X > block.X) { position.X += ((block.X + 1.0f) - (position.X - 0.81f)); velocity.X = 0; }
            }
        }



        public void CollisionX2()
        {
            Vector2 block = level.GetBlock(position);
            if (block.X > -1000)
            {
                if (OnGround || OnPlatform)
                {
                    // Step-up: when grounded and the cell two units above is not a solid block, a
                    // ledge up to 0.6 high is climbed instead of blocking.
                    if (level.GetBlockType(new Vector3(block.X, block.Y + 2, 0)) != Block.BlockType.SolidBlock && velocity.Y <= 0.02 && (block.Y + 1.0f) - (position.Y - 0.81f) <= 0.6f && (block.Y + 1.0f) - (position.Y - 0.81f) > 0)
                    {
                        position.Y += ((block.Y + 1.0f) - (position.Y - 0.81f));
                        // A step-up keeps velocity.X, so walking continues over the ledge.
                        return;
                    }
                }
                if (position.X < block.X) { position.X -= ((position.X + 0.81f) - (block.X - 1.0f)); velocity.X = 0; }
                if (position.X > block.X) { position.X += ((block.X + 1.0f) - (position.X - 0.81f)); velocity.X = 0; }
            }
        }


        /// <summary>
        /// Sets jump_count to 10, or 9 from a rope; type 1 gets 6, or 8 from a skoba. Gravity is
        /// zeroed, and Update turns the count into lift: 0.99 in total for 10, 0.33 for 6. Nothing
        /// happens mid-jump or without contact.
        /// </summary>
        public void DoJump()
        {
            if (jump_count == 0)
            {
                if (OnGround || OnLest || OnRope || OnPlatform||OnSkoba)
                {
                    if (!OnLest)
                    {
                        jump_count = 10;
                        if (OnRope) jump_count = 9;
                        if (type == 1) {
                            jump_count = 6; 
                            if (OnSkoba) jump_count = 8; 
                        }
                        gravity = 0;
                        level.jumpInstance.Volume = level.soundvolume;
                        level.jumpInstance.Pitch = 1;
                        level.jumpInstance.Play();
                    }


                    // A jump from a lest needs horizontal speed over 0.1 and lest_speed under
                    // 0.01, and it leaves the lest at once.
                    if (OnLest)
                    {
                        if (Math.Abs(velocity.X) > 0.1f && lest_speed < 0.01f)
                        {
                            jump_count = 10;
                            if (type == 1 && OnSkoba==false) jump_count = 6;
                            gravity = 0;
                            OnLest = false;
                            level.jumpInstance.Volume = level.soundvolume;
                            level.jumpInstance.Pitch = 1;
                            level.jumpInstance.Play();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works only from plain ground. A jump_count of 1 is decremented before its impulse is
        /// added, so the impulse is 0, and the push comes from gravity set to +0.02 for the next
        /// vertical step.
        /// </summary>
        public void DoSmallJump()
        {
            if (jump_count == 0)
            {
                if (OnGround || OnLest || OnRope || OnPlatform || OnSkoba)
                {
                    if (!OnLest && !OnRope && !OnSkoba && !OnPlatform)
                    {
                        jump_count = 1;
                        gravity = 0.02f;
                    }
                }
            }
        }

        /// <summary>
        /// Resolves vertical overlap with the same 0.81 and 1.0 extents as CollisionX. Hitting a
        /// block from below ends the jump, and landing on top sets OnGround and resets gravity to
        /// -0.02. With no block, and only when not jumping, gravity grows by 0.003 per frame until
        /// it reaches -0.15 or beyond.
        /// </summary>
        public void CollisionY()
        {
            Vector2 block = level.GetBlock(position);
            if (block.Y > -1000)
            {
                if (position.Y < block.Y) { position.Y -= ((position.Y + 0.81f) - (block.Y - 1.0f)); velocity.Y = 0; jump_count = 0; }
                if (position.Y > block.Y) { position.Y += ((block.Y + 1.0f) - (position.Y - 0.81f)); velocity.Y = 0; OnGround = true; gravity = -0.02f; }
            }
            else
            {
                {
                    if (jump_count == 0 && gravity > -0.15f)
                        gravity = gravity - 0.003f;
                }
            }
        }



        /// <summary>
        /// Type 0 draws with heroskin and any other type with heroskin2, using scale_count as the
        /// size.
        /// </summary>
        public void Draw(Camera camera)
        {
            if(type==0)draw_mesh.Draw(camera, position, moveRotation, heroskin, scale_count);else
            draw_mesh.Draw(camera, position, moveRotation, heroskin2, scale_count);
        }

        /// <summary>
        /// Draws with heroskin3 at Phantomposition. In horizontal levels the mesh is also turned by
        /// Pi in pitch, matching the Y mirroring.
        /// </summary>
        public void DrawPhantom(Camera camera, int isVertical)
        {
            if(isVertical==1)
            draw_mesh.Draw(camera, Phantomposition, moveRotation, heroskin3, scale_count);
            else
               draw_mesh.Draw(camera, Phantomposition, Matrix.CreateFromYawPitchRoll(0f, MathHelper.Pi, 0f), heroskin3, scale_count); 
        }
    }
}
