/*
 * Keeps one level's blocks in lists sorted by role, loads and saves them as binary level files,
 * runs their behaviour each frame and answers the hero's position queries about walls, hazards,
 * pickups and the other block types. LoadLevel clears all state, reads every block into blockList
 * and gives each one a BlockType by kind through FillBlocksTypes. BuildLevelForGame then moves
 * pickups, waypoints, dialogs, animated enemies and NPCs, and spawner blocks into their own lists,
 * swaps ground kinds for the current world and builds the per-kind instance matrices. While the
 * game is not paused, Update drives dialogs, the hero, enemies, spawners, bombs, pickups, shots
 * and block behaviours; then TurnBlocks recomputes positions from origins and the current
 * rotation, and the instance matrices are rebuilt for DrawGameMode. Each block has two
 * coordinates: origin, which most movement changes, and position, the rotated result used for
 * collision and drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;

using System.IO;

namespace MegaRunner
   {
    public class Level
       {
        /// <summary>
        /// None of these effects is loaded in this class. They have to be assigned before the first
        /// pickup, dig or explosion, because those paths call Play on them directly.
        /// </summary>
        public SoundEffect collect_s, collect_s2, dig_s, bum_s;

        /// <summary>
        /// Every effect played here is scaled by soundvolume. BumBum also divides it by the number
        /// of recent explosions.
        /// </summary>
        public float soundvolume = 1f;
        /// <summary>
        /// music_volume is the requested level. Update copies it into play_music_volume each frame
        /// and cuts it to 40% while paused, so 0.5 becomes 0.2.
        /// </summary>
        public float music_volume, play_music_volume;

        /// <summary>
        /// Only footstepInstance is driven here. Update starts it while the hero walks on ground or
        /// a platform, and stops it when walking ends, the game pauses or a dialog opens.
        /// </summary>
        public SoundEffectInstance fallInstance, footstepInstance, jumpInstance, deadInstance;

        /// <summary>
        /// For each kind 31 block, BuildLevelForGame copies every frame of skeletMesh into a new
        /// FrameModel; it does the same with NPCMesh for each NPC. Each copy gets a random start
        /// frame.
        /// </summary>
        public FrameModel skeletMesh, NPCMesh;

        /// <summary>
        /// RemapWorld sets this from the level's index in levelsOrder: 1 up to index 15, 3 for
        /// indices 16 to 30, and 2 above 30.
        /// </summary>
        public int world = 1;

        /// <summary>
        /// When true, LoadLevel reads level 28 from the file with a "t" prefix instead of the
        /// normal file.
        /// </summary>
        public bool trial = false;

        /// <summary>
        /// Holds every block right after loading and while editing. After BuildLevelForGame it
        /// keeps only the blocks that stay in the world grid, such as solid, decor, hazard, sign
        /// and enemy blocks. Each block's kind is an index into MeshList and InstancedMeshList.
        /// </summary>
        List<Block> blockList = new List<Block>();
        /// <summary>
        /// Holds collectable blocks (kinds 4, 5, 15 and 23) moved out of blockList, plus kind 4
        /// copies added at kind 22 and 36 blocks. CheckCollected and the object pass of Update walk
        /// this list.
        /// </summary>
        List<Block> objList = new List<Block>();
        /// <summary>
        /// Holds shots fired by kind 19 and 28 enemies. Each shot moves by its velocity every frame
        /// until it hits a solid block or passes 150 frames.
        /// </summary>
        List<Block> shotsList = new List<Block>();
        /// <summary>
        /// Holds kind 6 waypoints. Waypoints that share an id form one path, ordered by their place
        /// in this list (see GetWPNum).
        /// </summary>
        List<Block> wpList = new List<Block>();
        /// <summary>
        /// Holds placed dynamite that is counting down to its explosion. PlaceDynamite fills it.
        /// </summary>
        List<Block> bombList = new List<Block>();
        /// <summary>
        /// Holds signs with id 254 and every NPC. Each entry opens its dialog once, when the hero
        /// comes near, and is then removed. The level can't complete while any entries remain.
        /// </summary>
        List<Block> dialogsList = new List<Block>();
        /// <summary>
        /// Holds small enemies (scale.X below 0.5) of kinds 19, 20 and 28. These never act
        /// themselves; they only add new enemy blocks to blockList from time to time.
        /// </summary>
        List<Block> generatorsList = new List<Block>();
        /// <summary>
        /// NPCs with animated models are kept apart so Update can advance their frames on each
        /// frame the level isn't rotating.
        /// </summary>
        List<Block> NPCList = new List<Block>();
        /// <summary>
        /// Holds kind 31 enemies, each with its own animated FrameModel. BumBum damages them and
        /// Update walks them, separately from the enemies in blockList.
        /// </summary>
        List<Block> enemysList = new List<Block>();
        
        /// <summary>
        /// Indexed by block kind. Blocks receive it in the Block constructor, and DecorateLevel
        /// takes meshes from it.
        /// </summary>
        List<Model> MeshList;
        /// <summary>
        /// Holds one instanced model per kind. Its Count sizes the per-kind arrays, so every kind
        /// in blockList must be below that count or the instance build throws.
        /// </summary>
        List<InstancedModel> InstancedMeshList;
        /// <summary>
        /// Holds level numbers in play order. The index is the progression step used by
        /// GetNextLevel, GetPrevLevel and the world calculation.
        /// </summary>
        public List<int> levelsOrder = new List<int>();

        /// <summary>
        /// The waypoint mover also reads angle_h: it scales how far a moving block carries the hero
        /// by the cosine of angle_h.
        /// </summary>
        public float angle_h, angle_v, old_angle_h, old_angle_v, camera_distance;
        public Matrix rotation;

        /// <summary>
        /// Both are read from the level file as bytes. has_vertical is passed to hero.Update and
        /// hero.DrawPhantom.
        /// </summary>
        public int has_vertical;
        public int has_horizontal;
        /// <summary>
        /// The number of collect targets, counted by BuildLevelForGame and reset by FreeAll.
        /// hero.collectCount must reach it for the level to complete.
        /// </summary>
        public int TotalGold;

        /// <summary>
        /// Stays -10 until LoadLevel stores the requested level number. RemapWorld looks this
        /// number up in levelsOrder.
        /// </summary>
        public int levelNum = -10;

        public Hero hero;

        public bool editor_mode, read_sign;
        /// <summary>
        /// Update zeroes enemy_count and recounts it every call, so its value is only meaningful
        /// after the blocks pass of the current frame.
        /// </summary>
        public int rotDir_h, rotDir_v, enemy_count;
        /// <summary>
        /// menucount counts frames since the hero died or completed the level. bum_count counts
        /// recent explosions and drops by one on each Update.
        /// </summary>
        public int menucount, bum_count;
        public bool rotating, backrotating;

        /// <summary>
        /// A preShow level is loaded without a playable hero: the hero's saved position is skipped,
        /// enemies are dropped, no animated models are built, and the per-frame update and
        /// collection passes don't run.
        /// </summary>
        public bool preShow;
        public bool pause;
        /// <summary>
        /// While dialog_show is true, the main update pass is skipped but the hero still updates.
        /// No per-frame code here clears the flag; LoadLevel does.
        /// </summary>
        public bool dialog_show;
        public string read_text, dialog_text, master_sign, level_name;
        /// <summary>
        /// The rectangle around all block positions, computed by BuildLevelForGame before blocks
        /// are split into other lists. It starts from 9999 and -9999, so the first block sets both
        /// ends.
        /// </summary>
        public float MaxX, MinX, MaxY, MinY;

        /// <summary>
        /// A running count of the kind 19 and 28 enemies seen by FillBlocksTypes. It staggers their
        /// firing counters in steps of 20.
        /// </summary>
        int shot_enemys_count;

        public PartManager pm;

        /// <summary>
        /// Used for stalled-enemy recovery and for the random start frames of animated models.
        /// </summary>
        private Random RND;

        /// <summary>
        /// One array of world matrices per InstancedMeshList entry. It is rebuilt on every Update
        /// and at the end of BuildLevelForGame, and DrawGameMode reads the arrays in the same
        /// order.
        /// </summary>
        List<Matrix[]> instanceTransforms = new List<Matrix[]>();


        /// <summary>
        /// Screen-space effects. Update advances each one and drops it once its alphaFrame exceeds
        /// 1.
        /// </summary>
        public List<BumFX> fxList = new List<BumFX>();

        /// <summary>
        /// Creates a hero bound to this level and reads the level order at once, so the order file
        /// must exist at construction. camera_distance starts at 45 here, but FreeAll resets it to
        /// 38 and LoadLevel overwrites it from the file.
        /// </summary>
        public Level(List<Model> MeshList, List<InstancedModel> InstancedMeshList, bool editor_mode, Texture2D heroskin, Texture2D heroskin2, Texture2D heroskin3, bool preShow)
           {
            angle_h= angle_v = old_angle_h = old_angle_v = 0;
            rotDir_v=rotDir_h = 0;
            rotating = false;

            this.MeshList = MeshList;
            this.InstancedMeshList = InstancedMeshList;
            
            hero = new Hero(this,0,heroskin,heroskin2,heroskin3);
            camera_distance = 45;
            this.editor_mode = editor_mode;
            read_sign = false;
            master_sign = "\n....WorldMaster...";
            LoadLevelsOrder("order");
            RND = new Random();
            this.preShow = preShow;
            pause = false;
            dialog_text = "";
            dialog_show = false;
               
            
            }

        /// <summary>
        /// After adding, the whole list is reclassified and redecorated, so the new block's
        /// neighbours can switch meshes too. DecorateLevel calls IsFree for each block, so the cost
        /// of each add grows with the square of the block count.
        /// </summary>
        public void AddBlock(Block block)
           {
           
           blockList.Add(block);
           FillBlocksTypes();
           DecorateLevel();
           }
        /// <summary>
        /// Returns the kind of the first block within 1 unit on every axis (a cube test, not a
        /// distance test), or -1 when none is near. When blocks overlap, list order decides which
        /// one is returned.
        /// </summary>
        public int GetBlockKind(Vector3 position)
           {
           foreach (Block obj in blockList)
              {
              if (Math.Abs(obj.position.X-position.X)<=1.0f && Math.Abs(obj.position.Y - position.Y) <= 1.0f && Math.Abs(obj.position.Z - position.Z) <= 1.0f)
                  return obj.kind;
              }
           return -1;
           }
        /// <summary>
        /// Works like GetBlockKind but with a 0.2 tolerance, so it only matches a block almost
        /// exactly at that point. Returns DefaultBlockType when nothing matches.
        /// </summary>
        public Block.BlockType GetBlockType(Vector3 position)
           {
           foreach (Block obj in blockList)
              {
              if (Math.Abs(obj.position.X - position.X) <= 0.2f && Math.Abs(obj.position.Y - position.Y) <= 0.2f && Math.Abs(obj.position.Z - position.Z) <= 0.2f)
                  return obj.blockType;
              }
           return Block.BlockType.DefaultBlockType;
           }
        /// <summary>
        /// Here only kinds below 3 and kinds 9 and 10 block movement, whatever their blockType. Any
        /// such block within 1 on all three axes makes the position blocked.
        /// </summary>
        public bool CanMove(Vector3 position)
           {
            foreach (Block obj in blockList)
                {
                if (obj.kind<3 || obj.kind==9 || obj.kind==10)
                  {
                  if (Math.Abs(obj.position.X - position.X) <= 1.0f && Math.Abs(obj.position.Y - position.Y) <= 1.0f && Math.Abs(obj.position.Z - position.Z) <= 1.0f )
                    return false;
                  }
                }
           return true;
           }
        /// <summary>
        /// Tests only SolidBlock entries. The window is wide in X (strictly under 1) but thin in Y
        /// and Z (0.2). With a block at (0,0,0), the point (0.9,0.1,0) is not free, while (0,0.3,0)
        /// is. DecorateLevel uses this test to look for a block 2 units above or below.
        /// </summary>
        public bool IsFree(Vector3 position)
           {
           foreach (Block obj in blockList)
              {
              if (obj.blockType==Block.BlockType.SolidBlock)
              if (Math.Abs(obj.position.X - position.X) < 1.0f && Math.Abs(obj.position.Y - position.Y) < 0.2f && Math.Abs(obj.position.Z - position.Z) <= 0.2f)
                     return false;
              }
           return true;
           }
        /// <summary>
        /// Same as IsFree but with a Y window under 1, so a shot anywhere within a solid block's
        /// height counts as a hit.
        /// </summary>
        public bool IsFreeShot(Vector3 position)
           {
           foreach (Block obj in blockList)
              {
              if (obj.blockType==Block.BlockType.SolidBlock)
              if (Math.Abs(obj.position.X - position.X) < 1.0f && Math.Abs(obj.position.Y - position.Y) < 1.0f && Math.Abs(obj.position.Z - position.Z) <= 0.2f)
                     return false;
              }
           return true;
           }
        /// <summary>
        /// Compares against origin instead of position, so it works in the unrotated space where
        /// enemies move. The X tolerance is 1.6.
        /// </summary>
        public bool IsFreeBig(Vector3 position)
           {
           foreach (Block obj in blockList)
               {
               if (obj.blockType == Block.BlockType.SolidBlock)
               if (Math.Abs(obj.origin.X - position.X) <= 1.6f && Math.Abs(obj.origin.Y - position.Y) < 0.2f && Math.Abs(obj.origin.Z - position.Z) <= 0.2f)
                     return false;
               }
           return true;
           }
        /// <summary>
        /// Uses a wider box than IsFree (under 1.7 in X and Y, up to 1.2 in Z) over the rotated
        /// positions of solid blocks.
        /// </summary>
        public bool IsFreeRota(Vector3 position)
           {
           foreach (Block obj in blockList)
              {
              if (obj.blockType==Block.BlockType.SolidBlock)
              if (Math.Abs(obj.position.X - position.X) < 1.7f && Math.Abs(obj.position.Y - position.Y) < 1.7f && Math.Abs(obj.position.Z - position.Z) <= 1.2f)
                     return false;
              }
           return true;
           }

        /// <summary>
        /// Removes only the first decor block within 0.2 of Killpos and returns at once, so the
        /// index decrement before the return has no effect.
        /// </summary>
        public void KillDecorAT(Vector3 Killpos)
           {
           for(int i=0;i<blockList.Count();i++)
               {
               var obj=blockList[i];
               if (obj.blockType == Block.BlockType.Decor)
               if ((obj.position -Killpos).Length()<0.2f)
                   {
                    pm.Cubum(obj.position, 10, 2, 0, 360, 20, 1, 2, 0.6f);
                    blockList.RemoveAt(i--);
                    return;
                   }
               }
           }
        /// <summary>
        /// Removes each solid block other than kind 24 that lies within 1 unit in X and Y of a
        /// point 2 below the hero, spending one kirkaCount per block. Once kirkaCount reaches zero,
        /// the remaining blocks are left alone. Z is not compared.
        /// </summary>
        public void HeroDig()
           {
           for (int i = 0; i < blockList.Count(); i++)
               {
               var obj=blockList[i];
               if (obj.kind!=24)
               if (hero.kirkaCount>0)
               if (obj.blockType==Block.BlockType.SolidBlock)
               if (Math.Abs(hero.position.X - obj.position.X) <= 1.0f && Math.Abs(hero.position.Y-2 - obj.position.Y) <= 1.0f)
                  {
                  dig_s.Play(soundvolume, 0f, 0f);
                  pm.Cubum(obj.position, 10, 5, 0, 360, 20, 1, 2, 0.6f);
                  // KillDecorAT may remove a decor block earlier in blockList, which shifts obj
                  // down one slot, so its index is looked up again before removal. Example: obj is
                  // at index 5 and a decor at index 2 is removed, so obj moves to 4. IndexOf gives
                  // 4, RemoveAt(4) runs and i becomes 3, so the loop resumes at the block that
                  // followed obj.
                  KillDecorAT(obj.position);
                  hero.kirkaCount--;
                  i = blockList.IndexOf(obj);
                  blockList.RemoveAt(i--);
                  }
               }
           }
        /// <summary>
        /// Everything within radius (straight-line distance from position) reacts in this one call:
        /// dynamite is flagged, enemies in both enemy lists are damaged, and solid and decor blocks
        /// are destroyed.
        /// </summary>
        public void BumBum(Vector3 position, float radius)
            {
            // bum_count rises on each call and Update lowers it once per frame, so explosions
            // close together play quieter. Starting from none, two explosions in the same frame
            // play at full volume and then half.
            bum_count++;
            
            bum_s.Play(soundvolume / bum_count, 0f, 0f);

            // Only dynamite pickups with id 0 are flagged. The object pass of Update later turns
            // the flag into a new bomb through PlaceDynamite, so chained explosions spread over
            // later frames instead of recursing here.
            foreach (Block dyn in objList)
                {
                if (dyn.kind == 23 && dyn.id==0)
                   {
                   Vector3 l = dyn.position - position;
                    if (l.Length() < radius)
                     {
                     dyn.detonate = true;
                     }
                   }
                }


            for (int i = 0; i < enemysList.Count(); i++)
                {
                Block obj = enemysList[i];
                if (!obj.dead)
                if (obj.blockType == Block.BlockType.Enemy)
                    {
                    Vector3 l = obj.position - position;
                    if (l.Length() < radius)
                        {
                        // Each call in range costs one energy. A size pulse starts only when none
                        // is running: scale grows by 1.8, then Update shrinks it by 0.945 for 10
                        // frames, ending near the start size (1.8 × 0.945^10 ≈ 1.02).
                        obj.energy--;
                        if (obj.hit_count <= 0)
                            {
                            obj.hit_count = 10;
                            obj.scale *= 1.8f;
                            }
                        if (obj.energy <= 0)
                            {
                            pm.Cubum(obj.position, 10, 1, 0, 360, 20, 1, 2, 0.6f);
                            // Dead enemies stay in the list. Update shrinks them by 0.9 per frame,
                            // and DrawGameMode stops drawing kind 31 ones once scale.X is 0.1 or
                            // less.
                            obj.dead = true;
                            }
                        }
                    }
                }

            for (int i = 0; i < blockList.Count(); i++)
                {
                Block obj = blockList[i];
                
                // Enemies in blockList follow the same damage rule as above. Solid and decor
                // blocks in range are removed, except solid blocks tagged ROCKBLOCK (kind 24,
                // tagged by FillBlocksTypes), which survive.
                bool del = false;
                if (!obj.dead)
                if (obj.blockType == Block.BlockType.Enemy)
                   {
                   Vector3 l = obj.position - position;
                   if (l.Length() < radius)
                      {
                      obj.energy--;
                      if (obj.hit_count <= 0)
                         {
                         obj.hit_count = 10;
                         obj.scale *= 1.8f;
                         }
                      if (obj.energy <= 0)
                         {
                         pm.Cubum(obj.position, 10, 1, 0, 360, 20, 1, 2, 0.6f);
                         obj.dead = true;
                         }
                      }
                   }
                if (obj.blockType==Block.BlockType.SolidBlock)
                   {
                   Vector3 l = obj.position - position;
                   if (l.Length() < radius)
                      {
                      pm.Cubum(obj.position, 10, 5, 0, 360, 20, 1, 2, 0.6f);
                      if (obj.text != "ROCKBLOCK")
                        del = true;
                      }
                   }
                if (obj.blockType == Block.BlockType.Decor)
                    {
                    if ((obj.position - position).Length() < radius)
                      {
                      pm.Cubum(obj.position, 10, 5, 0, 360, 20, 1, 2, 0.6f);
                      del = true;
                      }
                    }
                if (del)
                   {
                   // Stepping i back keeps the loop on the block that moved into this slot.
                   blockList.RemoveAt(i--);
                   }
                }

            }
        /// <summary>
        /// Pickups are split by id. Those below 255 are taken when the hero touches them; those
        /// with id 255 (the else branch) are taken by hero.Phantomposition and drawn only by
        /// DrawPhantoms. A touch means under 1 unit apart on all three axes. Nothing is collected
        /// while the level rotates, in preShow, or after the hero dies.
        /// </summary>
        public void CheckCollected()
            {
            if (rotating || preShow || hero.dead)
                return;
            for (int i = 0; i < objList.Count(); i++)
                {
                var obj = objList[i];
                if (obj.id < 255)
                    {
                    if (Math.Abs(hero.position.X - obj.position.X) < 1.0f && Math.Abs(hero.position.Y - obj.position.Y) < 1.0f && Math.Abs(hero.position.Z - obj.position.Z) < 1.0f)
                        {
                        // Kinds 4 and 15 both count toward TotalGold. The completion flag is set
                        // as soon as the count reaches it, without the enemy and dialog conditions
                        // of the end-of-frame check in Update.
                        if (obj.kind == 4 || obj.kind==15)
                           {
                            hero.collectCount++;
                            collect_s.Play(soundvolume, 0f, 0f);
                            if (obj.kind == 4) pm.Cubum(obj.position, 10, 0, 0, 360, 20, 1, 2);
                            if (obj.kind == 15) pm.Cubum(obj.position, 10, 4, 0, 360, 20, 1, 2);
                            if (hero.collectCount==TotalGold)
                                if (!hero.comp)
                                   {
                                    hero.comp = true;
                                   }
                           }
                            
                        if (obj.kind == 5)
                            {
                            hero.kirkaCount ++;
                            collect_s2.Play(soundvolume, 0f, 0f);
                            pm.Cubum(obj.position, 10, 4, 0, 360, 20, 1, 2);
                            }
                        // A kind 23 with id above 0 respawns. Setting hide_count to -300 keeps it
                        // in the list but hides it from drawing and collection, and Update counts
                        // it back to 0 over 300 frames. Id 0 ones are removed like other pickups.
                        if (obj.kind == 23 && obj.hide_count>=0)
                            {
                            hero.dynamiteCount++;
                            collect_s2.Play(soundvolume, 0f, 0f);
                            pm.Cubum(obj.position, 10, 3, 0, 360, 20, 1, 2);
                            if (obj.id>0)
                                obj.hide_count=-300;
                            }
                        // Pickups just hidden for respawn stay in the list. Every other touched
                        // pickup is removed, with i stepped back to keep the loop aligned.
                        if (obj.hide_count >= 0)
                            objList.RemoveAt(i--);
                        }
                    }
                else if (Math.Abs(hero.Phantomposition.X - obj.position.X) < 1.0f && Math.Abs(hero.Phantomposition.Y - obj.position.Y) < 1.0f && Math.Abs(hero.Phantomposition.Z - obj.position.Z) < 1.0f)
                    {
                    if (obj.kind == 4 || obj.kind == 15)
                        {
                        hero.collectCount++;
                        collect_s.Play(soundvolume, 0f, 0f);
                        if (hero.collectCount == TotalGold)
                            if (!hero.comp)
                                {
                                hero.comp = true;
                                }
                        }

                        if (obj.hide_count >= 0)
                            objList.RemoveAt(i--);
                    }


                }

           }

        /// <summary>
        /// Gives the sign of the difference on X and Y only; Z stays 0. For example, from (0,0) to
        /// (3,-2) gives (1,-1). An axis with equal coordinates gives 0.
        /// </summary>
        public Vector3 DetectDirection(Vector3 source, Vector3 dest)
           {
           Vector3 res=Vector3.Zero;
           if (source.X < dest.X) res.X = 1;
           if (source.X > dest.X) res.X = -1;
           if (source.Y < dest.Y) res.Y = 1;
           if (source.Y > dest.Y) res.Y = -1;
           return res;
           }
        /// <summary>
        /// Returns the unit vector from source toward dest in the XY plane; a difference of (3,4)
        /// gives (0.6,0.8). When the points are equal, Atan2(0,0) is 0 and the result is (1,0), so
        /// callers still take one step along +X.
        /// </summary>
        public Vector3 DetectDirection2(Vector3 source, Vector3 dest)
           {
           Vector3 res = Vector3.Zero;
           double angle = Math.Atan2(dest.Y - source.Y, dest.X - source.X);
           res.X=(float)Math.Cos(angle);
           res.Y = (float)Math.Sin(angle);
           return res;
           }
        /// <summary>
        /// Returns the heading in whole degrees, truncated toward zero, in the range -180 to 180.
        /// For example, a difference of (0,-1) gives -90.
        /// </summary>
        public int DetectDirectionAngle(Vector3 source, Vector3 dest)
           {
           return (int)MathHelper.ToDegrees((float)Math.Atan2(dest.Y - source.Y, dest.X - source.X));
           }
        /// <summary>
        /// Returns wp's place among the waypoints that share its id, counted in list order. With
        /// ids [1,2,1,1], the element at list index 2 gets number 1. Returns -1 when wp isn't in
        /// wpList.
        /// </summary>
        int GetWPNum(Block wp)
           {
           int i = 0;
           foreach (Block obj in wpList)
               {
               if (wp==obj)
                   return i;
               if (wp.id==obj.id)
                   i++;
               }
           return -1;
           }

        /// <summary>
        /// Counts the waypoints in the path with this id. Movers wrap or finish when current_wp
        /// reaches this count.
        /// </summary>
        int GetMaxWp(int id)
           {
           int i = 0;
           foreach (Block obj in wpList)
               {
               if (obj.id== id)
                     i++;
               }
           return i;
           }
        /// <summary>
        /// Runs one game frame. The rotating argument hides the field of the same name: the passes
        /// here test the argument, while CheckCollected and TurnBlocks read the field. The
        /// per-frame passes only run outside preShow, pause and dialogs, but TurnBlocks, the
        /// instance-matrix rebuild and CheckCollected run on every call, even while paused.
        /// </summary>
        public void Update(GameTime gameTime, Matrix rotation, bool rotating, GraphicsDevice level_graphicsDevice, Camera level_camera)
            {
            if (bum_count > 0) bum_count--;

            if (!pause)
                play_music_volume = music_volume;
            else
                play_music_volume = music_volume * 0.4f;
            
            if (editor_mode) 
                hero.scale_count = 50;
            
            enemy_count = 0;

            if (pause || dialog_show)
                {
                // footstepInstance must already be assigned; otherwise reading its State here
                // throws.
                if (footstepInstance.State==SoundState.Playing) 
                    this.footstepInstance.Stop();
                }

            if (!preShow && !pause)
                {
                // The hero updates here only while a dialog is open, and below only while none is.
                // So it updates at most once per frame, and not at all on a frame where a dialog
                // opens between the two checks.
                if (!rotating && dialog_show)
                    hero.Update(gameTime, has_vertical);

                // Dialog triggers: signs fire within 8 units and NPCs within 3, both measured
                // between unrotated origins. Each fires once, because it is marked dead and
                // removed. If several fire in one frame, the last one sets dialog_text.
                for (int i = 0; i < dialogsList.Count(); i++)
                    {
                    Block eblock = dialogsList[i];
                    eblock.position.Z = 0.3f;
                    if ((hero.origin - eblock.origin).Length() < 8)
                        {
                        if (eblock.blockType==Block.BlockType.Sign)
                        {
                        if (!eblock.dead)
                            {
                            dialog_text = eblock.text;
                            dialog_show = true;
                            eblock.dead = true;
                            dialogsList.RemoveAt(i--);
                            }
                        }
                        }
                    if ((hero.origin - eblock.origin).Length() < 3)
                        {
                        if (eblock.blockType == Block.BlockType.NPC)
                            {
                            if (!eblock.dead)
                                {
                                dialog_text = eblock.text;
                                dialog_show = true;
                                eblock.dead = true;
                                dialogsList.RemoveAt(i--);
                                }
                            }
                        }
                    }

                }

                // The field is what the instance build in BuildLevelForGame reads; Update itself
                // keeps using the argument.
                this.rotation = rotation;
               

               if (!preShow && !pause && !dialog_show)
                  {
                  if (!rotating)
                      hero.Update(gameTime, has_vertical);

                if (!rotating)
                    {
                    for (int i = 0; i < fxList.Count(); i++)
                        {
                        var fx = fxList[i];
                        fx.Update(gameTime);
                        if (fx.alphaFrame > 1)
                            {
                            fxList.RemoveAt(i--);
                            }
                        }

                    // Footsteps play only when the hero moves faster than 0.02 horizontally, is
                    // alive, hasn't completed the level and stands on ground or a platform. Any
                    // other state stops a playing loop.
                    if (Math.Abs(hero.velocity.X) > 0.02f && !hero.dead && !hero.comp && (hero.OnGround || hero.OnPlatform))
                        {
                        footstepInstance.Volume = soundvolume * 0.2f;
                        footstepInstance.Pitch = -0.0f;
                        if (footstepInstance.State == SoundState.Stopped)
                            footstepInstance.Play();
                        }
                    else
                        if (footstepInstance.State == SoundState.Playing)
                            this.footstepInstance.Stop();

                    }



                if (!rotating)
                    {
                    // Counts frames after death or completion. The count pauses while the level
                    // rotates.
                    if (hero.dead || hero.comp)
                        menucount++;

                    foreach (Block NPC in NPCList)
                        NPC.frameMesh.Update(gameTime);

                    // Kind 31 enemies walk in origin space. RND.Next(-1, 1) returns -1 or 0
                    // because the upper bound is exclusive, so a stalled enemy either starts
                    // toward -X at 0.1 or stays stalled and retries next frame.
                    for (int i = 0; i < enemysList.Count(); i++)
                        {
                        var enemy = enemysList[i];
                        enemy.frameMesh.Update(gameTime);
                        if (enemy.dead)
                            enemy.scale *= 0.9f;
                        else
                            {
                            if (enemy.hit_count > 0)
                                {
                                enemy.hit_count--;
                                enemy.scale *= 0.945f;
                                }
                            
                            if (Math.Abs(enemy.velocity.X)<0.1f)
                                enemy.velocity.X = RND.Next(-1, 1) * 0.1f;

                            // The ground test looks 2 units below origin. Stepping off a ledge
                            // starts a fall at -0.05, which grows by 10% per frame until it passes
                            // -0.2, about 15 frames later (0.05 × 1.1^15 ≈ 0.21). Horizontal speed
                            // drops to 20% while airborne.
                            if (IsFreeBig(enemy.origin + new Vector3(0, -2, 0)))
                                {
                                if (enemy.OnGround)
                                    enemy.velocity.Y = -0.05f;
                                enemy.OnGround = false;
                                }
                            else
                                {
                                enemy.velocity.Y = 0;
                                enemy.OnGround = true;
                                }

                            float speed = 1;
                            
                            if (!enemy.OnGround && enemy.velocity.Y > -0.2f)
                                enemy.velocity.Y *= 1.1f;
                            if (!enemy.OnGround)
                                speed = 0.2f;

                            // The look-ahead is 8 times the step; at velocity 0.1 on ground that
                            // is 0.8 units. A wall ahead reverses the direction. Missing ground
                            // ahead also reverses it while on ground, which keeps walkers on their
                            // ledge.
                            if (!IsFreeBig(enemy.origin + new Vector3(8 * enemy.velocity.X*speed, enemy.velocity.Y, 0)))
                                enemy.velocity.X = -enemy.velocity.X;

                            if (IsFreeBig(enemy.origin + new Vector3(8 * enemy.velocity.X*speed, -2, 0)) && enemy.OnGround)
                                enemy.velocity.X = -enemy.velocity.X;

                            enemy.origin += new Vector3(enemy.velocity.X*speed, enemy.velocity.Y, 0);
                            }
                        }


                    // The spawn period is 250 frames, 200 when id is above 10, and 650 for small
                    // fire and mega types; id 10 itself gets 250. A spawn happens only when count
                    // is an exact multiple of the period, so a generator whose count starts at
                    // -200 first spawns 200 frames in.
                    foreach (Block block in generatorsList)
                        {
                        int add = 0;
                        if (block.id < 10) add = 0;
                        if (block.id > 10) add = -50;
                        if (block.blockType==Block.BlockType.SmallFireEnemy) add=400;
                        if (block.blockType == Block.BlockType.SmallMegaEnemy) add = 400;
                       if (block.count % (250 + add) == 0)
                            {
                            // SmallEnemy spawners copy themselves at their own position. The copy
                            // keeps the id, so it follows the same waypoint path as a path mover.
                            if (block.blockType == Block.BlockType.SmallEnemy)
                                blockList.Add(new Block(block.position, block.scale, block.kind, block.id, MeshList,block.blockType));
                            // Fire and mega spawners place their copy at the waypoint numbered
                            // current_wp in their id's path, then advance current_wp, wrapping to
                            // 0 after the last. Both branches break out of the loop, so each
                            // period spawns at most one copy, and none while the hero is dead.
                            if (block.blockType == Block.BlockType.SmallFireEnemy || block.blockType == Block.BlockType.SmallMegaEnemy)
                                if (!hero.dead)
                                foreach (Block wp in wpList)
                                    if (block.id == wp.id)
                                        if (block.current_wp == GetWPNum(wp))
                                            {
                                            blockList.Add(new Block(wp.position, block.scale, block.kind, block.id, MeshList, block.blockType));
                                            block.current_wp++;
                                            if (GetMaxWp(block.id) <= block.current_wp)
                                                block.current_wp = 0;
                                            else
                                                break;

                                            break;
                                            }
                            }
                        
                        block.count++;
                        }

                    //APPLY BOMB
                    for (int i = 0; i < bombList.Count(); i++)
                        {
                        // A bomb's counter rises by one each frame, and the bomb explodes once the
                        // counter is over 100. The blast kills the hero within 4 units, but
                        // jump_count and gravity are reset at any distance, and BumBum applies the
                        // same 4-unit radius to blocks.
                        var obj = bombList[i];
                        obj.count++;
                        pm.Cubum(obj.position + new Vector3(0, 1f, 0), 1, 1, 80, 100, 10, 1, 2);
                        if (obj.count > 100)
                            {
                            pm.Cubum(obj.position + new Vector3(0, -0.5f, 0), 20, 1, -20, 200, 20, 1, 2, 0.8f);
                            pm.Cubum(obj.position + new Vector3(0, -0.5f, 0), 20, 0, 0, 360, 20, 2, 4, 0.4f);
                            Viewport viewport = level_graphicsDevice.Viewport;
                            // Projects the world point to screen coordinates, so the BumFX appears
                            // where the blast is.
                            Vector3 v1 = viewport.Project(obj.position, level_camera.projection, level_camera.view, Matrix.Identity);
                            fxList.Add(new BumFX(new Vector2(v1.X, v1.Y), 0.2f));
                            BumBum(obj.position, 4);
                            if ((hero.position - obj.position).Length() < 4)
                                hero.Kill();
                            hero.jump_count = 4;
                            hero.gravity = 0;
                            bombList.RemoveAt(i--);


                            }
                        }

                    //APPLY OBJECTS
                    for (int i = 0; i < objList.Count(); i++)
                        {
                        Block obj = objList[i];
                        // This is the respawn countdown started by CheckCollected. pm.Cubum is
                        // called once when it reaches 0, the moment the pickup becomes visible and
                        // collectable again.
                        if (obj.hide_count < 0)
                            {
                            obj.hide_count++;
                            if (obj.hide_count == 0)
                                {
                                this.pm.Cubum(obj.position, 10, 3, 0, 360, 20, 1, 2);
                                }
                            }
                        // Here count is elapsed seconds, so the bob is time-based: Y shifts by
                        // 0.08 × sin(count × 1000°), one full cycle every 0.36 s, and each pickup
                        // spins 200° per second.
                        obj.count += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        obj.angle += 200f * (float)gameTime.ElapsedGameTime.TotalSeconds;
                        if (obj.kind == 4)
                            {
                            obj.draw_position = obj.position;
                            obj.draw_position.Y += 0.08f*(float)Math.Sin(MathHelper.ToRadians(obj.count*1000f));
                            }
                        if (obj.kind == 5)
                            {
                            obj.draw_position = obj.position;
                            obj.draw_position.Y += 0.08f*(float)Math.Sin(MathHelper.ToRadians(obj.count*1000f));
                            }
                        if (obj.kind == 15)
                            {
                            obj.draw_position = obj.position;
                            obj.draw_position.Y += 0.08f * (float)Math.Sin(MathHelper.ToRadians(obj.count * 1000f));
                            }
                        // Dynamite flagged by BumBum becomes a bomb with count 100 and leaves
                        // objList.
                        if (obj.kind == 23 && obj.detonate)
                            {
                            PlaceDynamite(obj.position, 100);
                            objList.RemoveAt(i--);
                            }
                        }

                        //APPLY SHOTS
                    for (int i = 0; i < shotsList.Count(); i++)
                        {
                        // Shots move through rotated position space by their velocity each frame.
                        // They end on touching a solid block or after 150 frames; a downward shot
                        // at 0.4 per frame covers 60 units in that time. Only hits add a BumFX,
                        // not timeouts.
                        var shot = shotsList[i];
                        shot.position += new Vector3(shot.velocity.X, shot.velocity.Y, 0);
                        shot.count++;
                        if (!IsFreeShot(shot.position) || shot.count > 150)
                            {
                            pm.Cubum(shot.position - new Vector3(0, -0.4f, 0), 10, 1, 10, 170, 10, 2, 4);
                            
                            if (shot.count<150)
                              {
                              Viewport viewport = level_graphicsDevice.Viewport;
                              Vector3 v1 = viewport.Project(shot.position, level_camera.projection, level_camera.view, Matrix.Identity);
                              fxList.Add(new BumFX(new Vector2(v1.X, v1.Y), 0.01f));
                              }

                            shotsList.RemoveAt(i--);
                            }
                        }



                    // read_sign is rebuilt every frame. It stays true only while a sign is within
                    // 1.5 of the hero, and read_text then holds that sign's text plus master_sign.
                    read_sign = false;

                    //APPLY BLOCKS
                    for (int i = 0; i < blockList.Count(); i++)
                         {
                         Block block = blockList[i];


                         // Only living Enemy-typed blocks of kinds 19, 20 and 28 count. Small
                         // variants have other types and don't block completion.
                         if (block.kind == 19 || block.kind == 20 || block.kind == 28)
                             if (!block.dead)
                                 if (block.blockType == Block.BlockType.Enemy)
                                    if (!editor_mode)
                                     enemy_count++;

                        if (block.blockType ==Block.BlockType.Sign) 
                            {
                            Vector3 l = block.position - hero.position;
                            if (l.Length() < 1.5f)
                                {
                                read_sign = true;
                                read_text = block.text + master_sign;
                                }
                            }
                        // A mine arms once the hero is within 4 units, then grows 2% per frame.
                        // After 51 frames it is about 2.75 times larger (1.02^51) and explodes
                        // like a bomb. It is removed before BumBum runs, so the blast pass over
                        // blockList doesn't meet it.
                        if (block.blockType == Block.BlockType.Mine && !editor_mode)
                            {
                            Vector3 l = block.position - hero.position;
                            if (l.Length() <= 4f && !block.detonate)
                                {
                                block.detonate = true;
                                collect_s2.Play(soundvolume, 1f, 0f);
                                }

                            if (block.detonate)
                                {
                                block.detonate_count++;
                                block.scale *= 1.02f;

                                if (block.detonate_count > 50)
                                    {
                                    pm.Cubum(block.position + new Vector3(0, -0.5f, 0), 20, 1, -20, 200, 20, 1, 2, 0.8f);
                                    pm.Cubum(block.position + new Vector3(0, -0.5f, 0), 20, 0, 0, 360, 20, 2, 4, 0.4f);
                                    Viewport viewport = level_graphicsDevice.Viewport;
                                    Vector3 v1 = viewport.Project(block.position, level_camera.projection, level_camera.view, Matrix.Identity);
                                    fxList.Add(new BumFX(new Vector2(v1.X, v1.Y), 0.2f));
                                    if ((hero.position - block.position).Length() < 4)
                                        hero.Kill();

                                    hero.jump_count = 4;
                                    hero.gravity = 0;
                                    blockList.RemoveAt(i--);
                                    BumBum(block.position, 4);
                                    }
                                }
                            }

                         // Only blocks with a non-zero id run the behaviours below, and none of
                         // them run in the editor or while the level rotates. count rises by one
                         // per frame.
                         if (block.id != 0)
                             if (!editor_mode)
                                  if (!rotating)
                                     {
                                     block.count += 1;
                                     
                                     // Kind 19 shooters fire one shot straight down at 0.4 per
                                     // frame every 100 counts. FillBlocksTypes starts each
                                     // shooter's count at 20 times its order, so three shooters
                                     // fire 20 frames apart.
                                     if (block.kind == 19)
                                         if (!block.dead)
                                             if (block.count % 100 == 0)
                                                 if(block.blockType!= Block.BlockType.SmallFireEnemy)
                                                 {
                                                 collect_s.Play(soundvolume, -1f, 0f);
                                                 block.count += 1;
                                                 pm.Cubum(block.position, 5, 1, 180, 360, 20, 2, 4);
                                                 shotsList.Add(new Block(block.position + new Vector3(0, -0.7f, 0), new Vector3(0.2f, 0.8f, 0.2f), 21, 0, MeshList, new Vector2(0, -0.4f)));
                                                 }

                                     // Kind 28 fires a pair of horizontal shots, one each way, on
                                     // the same 100-count schedule. Small mega types are excluded.
                                     if (block.kind == 28)
                                         if (!block.dead)
                                             if (block.count % 100 == 0)
                                                 if (block.blockType != Block.BlockType.SmallMegaEnemy)
                                                 {
                                                 collect_s.Play(soundvolume, -1f, 0f);
                                                 block.count += 1;
                                                 pm.Cubum(block.position, 5, 1, 180, 360, 20, 2, 4);
                                                 shotsList.Add(new Block(block.position + new Vector3(0.3f, 0, 0), new Vector3(0.8f, 0.2f, 0.2f), 21, 0, MeshList, new Vector2(0.4f, 0)));
                                                  shotsList.Add(new Block(block.position + new Vector3(-0.3f, 0, 0), new Vector3(0.8f, 0.2f, 0.2f), 21, 0, MeshList, new Vector2(-0.4f,0)));
                                                 }

                                     // Small fire enemies re-aim at the hero's origin every 8
                                     // counts and move 0.1 per frame along that heading. Touching
                                     // the hero kills it and sets count to 400; on the next frame
                                     // count passes 400 and the enemy is removed with an effect,
                                     // which is also how it expires once count passes 400.
                                     if (block.blockType == Block.BlockType.SmallFireEnemy)
                                        {
                                        if (block.count % 4 == 0 && block.count>0)
                                            {
                                            if (block.count % 8 == 0) block.moveangle =DetectDirectionAngle(block.origin, hero.origin);
                                            int angleA=DetectDirectionAngle(block.position, hero.position);
                                            pm.Cubum(block.position, 1, 1, 180+angleA-25, 180+angleA+25, 20, 1, 1, 0.4f);
                                            pm.Cubum(block.position, 1, 0, 180+angleA-15, 180+angleA+15, 20, 1, 2, 0.35f);
                                            }
                                            block.origin += 0.1f * new Vector3((float)Math.Cos(MathHelper.ToRadians(block.moveangle)), (float)Math.Sin(MathHelper.ToRadians(block.moveangle)), 0);
                                            if (!hero.dead)
                                                 if ((hero.position - block.position).Length() < 1)
                                                    {
                                                    hero.Kill();
                                                    block.count = 400;
                                                    }
                                            if (block.count>400)
                                                {
                                                    Viewport viewport = level_graphicsDevice.Viewport;
                                                    Vector3 v1 = viewport.Project(block.position, level_camera.projection, level_camera.view, Matrix.Identity);
                                                    fxList.Add(new BumFX(new Vector2(v1.X, v1.Y), 0.01f));
                                                    pm.Cubum(block.position, 8, 1, 0, 360, 20, 1, 2);
                                                    blockList.RemoveAt(i--);
                                                 }
                                        }

                                     // Small mega enemies first move straight up or down until
                                     // they are within 0.5 of the hero's height. Then they lock a
                                     // left or right heading and charge at 0.2 per frame (two 0.1
                                     // steps). Contact and expiry work as for small fire enemies.
                                     if (block.blockType == Block.BlockType.SmallMegaEnemy)
                                        {
                                        int angleA = DetectDirectionAngle(block.position, hero.position);
                                        if (!block.atack) block.moveangle = DetectDirectionAngle(block.origin, hero.origin);
                                        if (!block.atack)
                                              {
                                              if (block.origin.Y>hero.origin.Y) block.moveangle=270;
                                              if (block.origin.Y<hero.origin.Y) block.moveangle=90;
                                              if (Math.Abs(block.origin.Y - hero.origin.Y) < 0.5f)
                                                 {
                                                 block.atack = true;
                                                 if (block.origin.X > hero.origin.X) block.moveangle = 180;
                                                 if (block.origin.X < hero.origin.X) block.moveangle = 0;
                                                 }
                                              }

                                        if (block.count % 4 == 0 && block.count > 0)
                                            {

                                            pm.Cubum(block.position, 1, 1, 180 + angleA - 25, 180 + angleA + 25, 20, 1, 1, 0.4f);
                                            pm.Cubum(block.position, 1, 0, 180 + angleA - 15, 180 + angleA + 15, 20, 1, 2, 0.35f);
                                            }
                                        block.origin += 0.1f * new Vector3((float)Math.Cos(MathHelper.ToRadians(block.moveangle)), (float)Math.Sin(MathHelper.ToRadians(block.moveangle)), 0);
                                        if (block.atack)
                                            {
                                            block.origin += 0.1f * new Vector3((float)Math.Cos(MathHelper.ToRadians(block.moveangle)), (float)Math.Sin(MathHelper.ToRadians(block.moveangle)), 0);
                                            }
                                        
                                        if (!hero.dead)
                                            if ((hero.position - block.position).Length() < 1)
                                                {
                                                hero.Kill();
                                                block.count = 400;
                                                }
                                        if (block.count > 400)
                                            {
                                            Viewport viewport = level_graphicsDevice.Viewport;
                                            Vector3 v1 = viewport.Project(block.position, level_camera.projection, level_camera.view, Matrix.Identity);
                                            fxList.Add(new BumFX(new Vector2(v1.X, v1.Y), 0.01f));
                                            pm.Cubum(block.position, 8, 1, 0, 360, 20, 1, 2);
                                            blockList.RemoveAt(i--);
                                            }
                                        }

                                     // Dead blocks shrink by 10% per frame. Living ones finish any
                                     // hit pulse started by BumBum.
                                     if (block.dead)
                                        block.scale *= 0.9f;
                                     else
                                        {
                                        if (block.hit_count > 0)
                                            {
                                            block.hit_count--;
                                            block.scale *= 0.945f;
                                            }

                                        //PATH FIND
                                        foreach (Block wp in wpList)
                                            if (wp.id == block.id)
                                                if (block.current_wp == GetWPNum(wp))
                                                    if (block.blockType != Block.BlockType.SmallFireEnemy && block.blockType != Block.BlockType.SmallMegaEnemy)
                                                    {
                                                    // Path movers step toward their current waypoint at
                                                    // 0.1 per frame, 0.15 for ids 20 to 29, and 0.2 from
                                                    // id 30; for example, id 25 moves 0.15 per frame.
                                                    // Fire and mega types steer themselves above and
                                                    // skip this.
                                                    float myspeed = 0.1f;
                                                    if (block.id >= 20) myspeed = 0.15f;
                                                    if (block.id >= 30) myspeed = 0.2f;
                                                    Vector3 dir = DetectDirection2(block.origin, wp.origin);
                                                    block.origin += myspeed * dir;
                                                    // A hero standing on the block, flagged by
                                                    // SetHeroOn, is carried along and placed 1.5 above
                                                    // it. HeroOn is cleared right after, so SetHeroOn
                                                    // has to run again every frame to keep the hero
                                                    // carried.
                                                    if (block.HeroOn)
                                                            {
                                                            hero.position += myspeed * dir * (float)Math.Cos(MathHelper.ToRadians(angle_h));
                                                            hero.position.Y = block.position.Y + 1.5f;
                                                            }

                                                    block.HeroOn = false;
                                                    if (block.blockType==Block.BlockType.SmallEnemy)
                                                    if (block.count % 4 == 0)
                                                     {
                                                     int angleA=DetectDirectionAngle(block.position, wp.position);
                                                     pm.Cubum(block.position, 1, 1, 180+ angleA-25, 180+ angleA+25, 20, 1, 1, 0.4f);
                                                     pm.Cubum(block.position, 1, 0, 180+ angleA-15, 180+ angleA+15, 20, 1, 2, 0.35f);
                                                     }

                                                    // A mover arrives when the remaining distance is
                                                    // under one step, so it never overshoots by more
                                                    // than a step. At the end of the path, ordinary
                                                    // movers loop back to waypoint 0, while SmallEnemy
                                                    // blocks are removed with an effect.
                                                    if ((block.origin - wp.origin).Length() < myspeed)
                                                        {
                                                       
                                                        block.current_wp++;
                                                        if (GetMaxWp(block.id) <= block.current_wp)
                                                          {
                                                          if (block.blockType!=Block.BlockType.SmallEnemy)
                                                            block.current_wp = 0;
                                                          else
                                                            {
                                                                Viewport viewport = level_graphicsDevice.Viewport;
                                                                Vector3 v1 = viewport.Project(block.position, level_camera.projection, level_camera.view, Matrix.Identity);
                                                                fxList.Add(new BumFX(new Vector2(v1.X, v1.Y), 0.01f));
                                                                pm.Cubum(block.position, 8, 1, 0, 360, 20, 1, 2);
                                                                blockList.RemoveAt(i--);
                                                                }
                                                          }
                                                        }
                                                    }
                                        }
                                    }
                         }

                    // Completion needs no counted enemies left, no unseen dialogs, and every
                    // collect target taken. It is checked only outside the editor.
                    if (!editor_mode)
                        if (enemy_count == 0)
                            if (dialogsList.Count == 0)
                                if (!hero.comp)
                                    if (hero.collectCount == TotalGold)
                                       {
                                        hero.comp = true;
                                       }
                    }
                }
            
            // Runs even while paused, so positions always follow the current rotation.
            TurnBlocks(rotation);

            {
                // Counts blocks per kind, allocates one array per instanced model, then fills each
                // array in blockList order. Every block's kind must be below
                // InstancedMeshList.Count.
                int[] blockTypes = new int[InstancedMeshList.Count];

                foreach (var block in blockList)
                    blockTypes[block.kind]++;

                instanceTransforms.Clear();

                int j = 0;
                foreach (var iModel in this.InstancedMeshList)
                {
                    instanceTransforms.Add(new Matrix[blockTypes[j]]);
                    j++;
                }


                int[] allTypes = new int[InstancedMeshList.Count];
                foreach (var block in blockList)
                {

                    // Enemy blocks skip the leading level rotation, so their mesh isn't turned
                    // with the world. All other blocks are rotated by it before their own Y
                    // rotation, scale and translation.
                    if (block.blockType==Block.BlockType.Enemy)
                        {
                        instanceTransforms[block.kind][allTypes[block.kind]] = Matrix.CreateRotationY(MathHelper.ToRadians(block.angle)) * Matrix.CreateScale(block.scale.X, block.scale.Y, block.scale.Z) * Matrix.CreateTranslation(block.position);
                        }
                    else
                    instanceTransforms[block.kind][allTypes[block.kind]] = rotation * Matrix.CreateRotationY(MathHelper.ToRadians(block.angle)) * Matrix.CreateScale(block.scale.X, block.scale.Y, block.scale.Z) * Matrix.CreateTranslation(block.position);

                    allTypes[block.kind]++;
                }

                // Runs after positions are recomputed, so pickups are tested at this frame's
                // rotated positions.
                CheckCollected();
            }

            }

        /// <summary>
        /// Only kinds 0 to 2 collide here. Each block within 2 units in X and Y gets a 2×2×2 box
        /// around its position, stored on the block; the method returns true on the first box that
        /// intersects the player's box.
        /// </summary>
        public bool CheckCollisons(Vector3 newPlayerPos, BoundingBox playerBBox)
            {
            foreach (Block obj in blockList)
                {
                if (obj.kind <=2)
                    if (Math.Abs(obj.position.X - newPlayerPos.X) <= 2.0f && Math.Abs(obj.position.Y - newPlayerPos.Y) <= 2.0f)
                        {
                        obj.bbox = new BoundingBox(obj.position + new Vector3(-1, -1, -1), obj.position + new Vector3(1, 1, 1));
                        if (playerBBox.Intersects(obj.bbox)) 
                            return true;
                        }

                }

            return false;
            }

        /// <summary>
        /// Runs the same test but returns the Y of the first block hit, or 999 when nothing is hit.
        /// Callers must treat 999 as no contact.
        /// </summary>
        public float CheckCollisonsY(Vector3 newPlayerPos, BoundingBox playerBBox)
            {
            foreach (Block obj in blockList)
                {
                if (obj.kind <= 2)
                    if (Math.Abs(obj.position.X - newPlayerPos.X) <= 2.0f && Math.Abs(obj.position.Y - newPlayerPos.Y) <= 2.0f)
                        {
                        obj.bbox = new BoundingBox(obj.position + new Vector3(-1, -1, -1), obj.position + new Vector3(1, 1, 1));
                        if (playerBBox.Intersects(obj.bbox))
                            return obj.position.Y;
                        }

                }

            return 999;
            }

        /// <summary>
        /// Resets per-level state between loads: all lists are emptied and the hero's counters are
        /// cleared, except that in preShow the hero is left alone. GC.Collect forces a collection
        /// of the dropped blocks right away.
        /// </summary>
        public void FreeAll()
            {
            angle_h = 0;
            angle_v = 0;
            camera_distance = 38;
            TotalGold = 0;

            if (!preShow)
                {
                hero.dead = false;
                hero.comp = false;
                hero.gravity = 0;
                hero.velocity = Vector2.Zero;
                hero.kirkaCount = 0;
                hero.collectCount = 0;
                hero.dynamiteCount = 0;
                hero.scale_count = 0;
                }
            
            pause = false;
            blockList.Clear();
            objList.Clear();
            wpList.Clear();
            shotsList.Clear();
            bombList.Clear();
            generatorsList.Clear();
            dialogsList.Clear();
            enemysList.Clear();
            NPCList.Clear();
            
            GC.Collect();
            }

        /// <summary>
        /// Returns true when a Lest block is under 1 away in X and from 0 to 2 above the hero,
        /// because |obj.Y - hero.Y - 1| ≤ 1; with the hero at Y 5, blocks at Y 5 to 7 qualify.
        /// Otherwise the hero's Y is snapped to a nearby kind 3 block first, and then false is
        /// returned.
        /// </summary>
        public bool CanLestUp()
            {
            foreach (Block obj in blockList)
                {
                if (obj.blockType==Block.BlockType.Lest)
                if (Math.Abs(obj.position.X - hero.position.X) < 1.0f && Math.Abs(obj.position.Y -hero.position.Y-1) <= 1.0f)
                    return true;
                }

            FixHeroLestY();
            return false;
            }
        
        /// <summary>
        /// Only kind 3 is used here, not the other Lest kind, 16. Every match overwrites Y, so the
        /// last matching block in the list wins.
        /// </summary>
        public void FixHeroLestY()
            {
            foreach (Block obj in blockList)
                {
                if (obj.kind == 3)
                    if (Math.Abs(obj.position.X - hero.position.X) < 1.0f && Math.Abs(obj.position.Y - hero.position.Y) <= 1.0f)
                        hero.position.Y = obj.position.Y;
                }
            }

        /// <summary>
        /// Returns the text of the first Sign or NPC within 1 in X and 2 in Y, or the literal
        /// "NoSign" when none is close.
        /// </summary>
        public string GetSign(Vector3 position)
            {
            foreach (Block obj in blockList)
                if (obj.blockType==Block.BlockType.Sign || obj.blockType == Block.BlockType.NPC)
                    if (Math.Abs(obj.position.X - position.X) < 1.0f && Math.Abs(obj.position.Y - position.Y) <= 2.0f)
                        return obj.text;
            return "NoSign";
            }
        /// <summary>
        /// Writes the text into every block in the window, whatever its type. Only Sign and NPC
        /// texts are saved by SaveLevel.
        /// </summary>
        public void SetSign(Vector3 position, string text)
            {
            foreach (Block obj in blockList)
                if (Math.Abs(obj.position.X - position.X) < 1.0f && Math.Abs(obj.position.Y - position.Y) <= 2.0f)
                    obj.text = text;
            }

        /// <summary>
        /// Returns the position of the first Lest block near the point. (-1000,-1000) means none
        /// was found; the other lookups below use the same sentinel.
        /// </summary>
        public Vector2 GetLest(Vector3 position)
            {
            foreach (Block obj in blockList)
                if (obj.blockType==Block.BlockType.Lest)
                    if (Math.Abs(obj.position.X - position.X) < 1.0f && Math.Abs(obj.position.Y - position.Y) <= 2.0f)
                        return new Vector2(obj.position.X, obj.position.Y);
            return new Vector2(-1000, -1000);
            }

        /// <summary>
        /// The rope lookup uses a wide X window (under 2) and a tight Y window (0.3).
        /// </summary>
        public Vector2 GetRope(Vector3 position)
            {
            foreach (Block obj in blockList)
                if (obj.blockType == Block.BlockType.Rope)
                        if (Math.Abs(obj.position.X - position.X) < 2f && Math.Abs(obj.position.Y - position.Y) <= 0.3f)
                            return new Vector2(obj.position.X, obj.position.Y);
            return new Vector2(-1000, -1000);
            }

        /// <summary>
        /// The Skoba lookup needs close alignment: 0.2 in X and 0.3 in Y.
        /// </summary>
        public Vector2 GetSkoba(Vector3 position)
            {
            foreach (Block obj in blockList)
                if (obj.blockType == Block.BlockType.Skoba)
                        if (Math.Abs(obj.position.X - position.X) <= 0.2f && Math.Abs(obj.position.Y - position.Y) <= 0.3f)
                            return new Vector2(obj.position.X, obj.position.Y);
            return new Vector2(-1000, -1000);
            }

        /// <summary>
        /// The platform window is under 1.8 in X and under 0.5 in Y, the same window SetHeroOn
        /// uses.
        /// </summary>
        public Vector2 GetPlatform(Vector3 position)
            {
            foreach (Block obj in blockList)
                if (obj.blockType == Block.BlockType.PlatformBlock)
                        if (Math.Abs(obj.position.X - position.X) < 1.8f && Math.Abs(obj.position.Y - position.Y) < 0.5f)
                            return new Vector2(obj.position.X, obj.position.Y);
            return new Vector2(-1000, -1000);
            }

        /// <summary>
        /// The lift window is under 3.5 in X and under 1 in Y, wider than the window SetHeroOn uses
        /// for lifts.
        /// </summary>
        public Vector2 GetLift(Vector3 position)
            {
            foreach (Block obj in blockList)
                if (obj.blockType == Block.BlockType.LiftBlock)
                        if (Math.Abs(obj.position.X - position.X) < 3.5f && Math.Abs(obj.position.Y - position.Y) < 1.0f)
                            return new Vector2(obj.position.X, obj.position.Y);

            return new Vector2(-1000, -1000);
            }

        /// <summary>
        /// Flags every platform or lift within 1.8 in X and 0.5 in Y of the point. The waypoint
        /// mover in Update reads and clears the flag.
        /// </summary>
        public void SetHeroOn(Vector3 position)
            {
            foreach (Block obj in blockList)
                if (obj.blockType == Block.BlockType.PlatformBlock)
                        if (Math.Abs(obj.position.X - position.X) < 1.8f && Math.Abs(obj.position.Y - position.Y) < 0.5f)
                            obj.HeroOn=true;
            foreach (Block obj in blockList)
                if (obj.blockType == Block.BlockType.LiftBlock)
                        if (Math.Abs(obj.position.X - position.X) < 1.8f && Math.Abs(obj.position.Y - position.Y) < 0.5f)
                            obj.HeroOn=true;
            }

        /// <summary>
        /// Checks hazards in this order and returns on the first hit: Shtik blocks, living Enemy
        /// and SmallEnemy blocks, living enemies in enemysList, any shot, and finally falling below
        /// Y -40 outside the editor. That last test reads hero.position, not the argument.
        /// </summary>
        public bool GetDead(Vector3 position)
            {
            foreach (Block obj in blockList)
                if (obj.blockType == Block.BlockType.Shtik)
                        if (Math.Abs(obj.position.X - position.X) <= 1.4f && Math.Abs(obj.position.Y - position.Y) < 0.5f)
                            return true;

            foreach (Block obj in blockList)
                if (!obj.dead)
                if (obj.blockType == Block.BlockType.Enemy)
                        if (Math.Abs(obj.position.X - position.X) <= 1.5f && Math.Abs(obj.position.Y - position.Y) <= 1.6f)
                            return true;
            foreach (Block obj in blockList)
                if (!obj.dead)
                if (obj.blockType == Block.BlockType.SmallEnemy)
                    if (Math.Abs(obj.position.X - position.X) <= 1f && Math.Abs(obj.position.Y - position.Y) <= 1f)
                        return true;
            foreach (Block obj in enemysList)
                if (!obj.dead)
                    if (obj.blockType == Block.BlockType.Enemy)
                        if (Math.Abs(obj.position.X - position.X) <= 1.5f && Math.Abs(obj.position.Y - position.Y) < 1.5f)
                            return true;

            foreach (Block obj in shotsList)
                    if (Math.Abs(obj.position.X - position.X) <= 1f && Math.Abs(obj.position.Y - position.Y) <= 1f)
                            return true;

            if (hero.position.Y<-40)
                if (!editor_mode)
                return true;

            return false;
            }

        /// <summary>
        /// Returns the first solid block within 1.8 on X and Y, or the (-1000,-1000) sentinel.
        /// </summary>
        public Vector2 GetBlock(Vector3 position)
            {
            foreach (Block obj in blockList)
                if (obj.blockType == Block.BlockType.SolidBlock)
                    if (Math.Abs(obj.position.X - position.X) < 1.8f && Math.Abs(obj.position.Y - position.Y) < 1.8f)
                        return new Vector2(obj.position.X, obj.position.Y);
            return new Vector2(-1000, -1000);
            }

        /// <summary>
        /// Swaps the five base ground kinds (0, 1, 2, 13, 22) for the world 2 variants (32 to 36)
        /// or the world 3 variants (37 to 41); world 1 leaves them unchanged. Example: a level at
        /// index 20 in levelsOrder is world 3, so kind 1 becomes 38. Only kind changes, which the
        /// instance build reads; mesh stays as it was.
        /// </summary>
        public void RemapWorld()
           {
           world = 1;
           if (GetBaseLevel(levelNum) > 15) world = 3;
           if (GetBaseLevel(levelNum) > 30) world = 2;

           foreach (Block obj in blockList)
              {
              if (obj.kind == 0 && world > 1)
                 {
                 if (world == 2) obj.kind = 32;
                 if (world == 3) obj.kind = 37;
                 }
              if (obj.kind == 1 && world > 1)
                 {
                 if (world == 2) obj.kind = 33;
                 if (world == 3) obj.kind = 38;
                 }
              if (obj.kind == 2 && world > 1)
                 {
                 if (world == 2) obj.kind = 34;
                 if (world == 3) obj.kind = 39;
                 }
              if (obj.kind == 13 && world > 1)
                 {
                 if (world == 2) obj.kind = 35;
                 if (world == 3) obj.kind = 40;
                 }
              if (obj.kind == 22 && world > 1)
                 {
                 if (world == 2) obj.kind = 36;
                 if (world == 3) obj.kind = 41;
                 }
              }
           }
        /// <summary>
        /// Chooses a face variant for each solid block below kind 30, other than 22 and 24, by
        /// checking whether the spots 2 above and 2 below are free. Both free gives 13, only above
        /// gives 1, only below gives 2, and neither gives 0. The four tests exclude each other, so
        /// exactly one applies. Remapped kinds (32 and up) are left alone.
        /// </summary>
        public void DecorateLevel()
           {
           foreach (Block obj in blockList)
              {
              if (obj.kind < 30 && obj.kind != 22 && obj.kind != 24)
                 {
                 if (obj.blockType == Block.BlockType.SolidBlock && IsFree(obj.position + new Vector3(0, 2, 0)) && IsFree(obj.position + new Vector3(0, -2, 0)))
                    {
                    obj.kind = 13;
                    obj.mesh = MeshList[obj.kind];
                    }
                 if (obj.blockType == Block.BlockType.SolidBlock && IsFree(obj.position + new Vector3(0, 2, 0)) && !IsFree(obj.position + new Vector3(0, -2, 0)))
                    {
                    obj.kind = 1;
                    obj.mesh = MeshList[obj.kind];
                    }
                 if (obj.blockType == Block.BlockType.SolidBlock && !IsFree(obj.position + new Vector3(0, 2, 0)) && IsFree(obj.position + new Vector3(0, -2, 0)))
                    {
                    obj.kind = 2;
                    obj.mesh = MeshList[obj.kind];
                    }
                 if (obj.blockType == Block.BlockType.SolidBlock && !IsFree(obj.position + new Vector3(0, 2, 0)) && !IsFree(obj.position + new Vector3(0, -2, 0)))
                    {
                    obj.kind = 0;
                    obj.mesh = MeshList[obj.kind];
                    }
                 }
              }
           }

        /// <summary>
        /// Sets blockType from kind; kinds not listed keep whatever type they already had. Enemy
        /// kinds get energy 2, or 3 for kinds 19 and 28, and a starting count of 20 times the
        /// number of 19 and 28 enemies seen so far, so the first three get 20, 40 and 60. A scale
        /// under 0.5 turns them into the small types.
        /// </summary>
        public void FillBlocksTypes()
           {
           shot_enemys_count = 0;
           foreach (Block obj in blockList)
               {
                if (obj.kind==31) obj.blockType = Block.BlockType.Enemy;

                if (obj.kind==29 || obj.kind==30) obj.blockType = Block.BlockType.NPC;


               if (obj.kind==24 || obj.kind == 0 || obj.kind == 1 || obj.kind == 2 || obj.kind == 13 || obj.kind==22)
                   {
                   obj.blockType = Block.BlockType.SolidBlock;
                   if (obj.kind == 24) obj.text = "ROCKBLOCK";
                   // id 10 marks solid blocks (and Shtik blocks below) as fixed, so TurnBlocks
                   // leaves them in place when the level rotates.
                   if (obj.id == 10) obj.IsFixed = true;
                   }

                if (obj.kind == 3 || obj.kind==16)
                   {
                    obj.blockType = Block.BlockType.Lest;
                   }

                if (obj.kind==49 || obj.kind == 45 || obj.kind == 46 || obj.kind == 48 || obj.kind == 42 || obj.kind == 43 || obj.kind == 44)
                   {
                     obj.blockType = Block.BlockType.Decor;
                   }

                if (obj.kind == 17)
                   {
                     obj.blockType = Block.BlockType.LiftBlock;
                   }
                
                if (obj.kind == 18)
                   {
                   obj.blockType = Block.BlockType.Sign;
                   }
                if (obj.kind == 19 || obj.kind == 20 || obj.kind == 28)
                    {
                    obj.blockType = Block.BlockType.Enemy;
                    if (obj.scale.X < 0.5f) obj.blockType = Block.BlockType.SmallEnemy;
                    if (obj.scale.X < 0.5f && obj.kind == 19) obj.blockType = Block.BlockType.SmallFireEnemy;
                    if (obj.scale.X < 0.5f && obj.kind == 28) obj.blockType = Block.BlockType.SmallMegaEnemy;

                    obj.energy = 2;
                    if (obj.kind == 19) obj.energy = 3;
                    if (obj.kind == 28) obj.energy = 3;

                    if (obj.kind == 19)
                        shot_enemys_count++;
                    if (obj.kind == 28)
                        shot_enemys_count++;
                    
                    // Kind 20 enemies get the same formula without raising the counter, so they
                    // share the offset of the last kind 19 or 28 seen before them, or 0 if there
                    // was none.
                    obj.count = shot_enemys_count*20;
                    }
                if (obj.kind == 16)
                    obj.IsFixed = true;
               if (obj.kind == 7)
                    obj.blockType = Block.BlockType.Rope;

               if (obj.kind == 25 || obj.kind == 26)
                    obj.blockType = Block.BlockType.Skoba;

               if (obj.kind == 14)
                    obj.blockType = Block.BlockType.PlatformBlock;

               if (obj.kind == 9 || obj.kind == 10 || obj.kind == 11 || obj.kind == 12)
                   {
                   obj.blockType = Block.BlockType.Shtik;
                   if (obj.id == 10) obj.IsFixed = true;
                   }
               if (obj.kind == 27)
                   {
                   obj.blockType = Block.BlockType.Mine;
                   }


               }
           }

        /// <summary>
        /// Shifts position and origin together, so the next TurnBlocks doesn't undo the move. Only
        /// blockList is shifted.
        /// </summary>
        public void MoveBlocks(Vector3 offset)
           {
           foreach (Block obj in blockList)
              {
              obj.position += offset;
              obj.origin += offset;
              }
           }

        /// <summary>
        /// Adds a kind 23 bomb and passes count to the Block constructor. The bomb pass in Update
        /// explodes bombs whose count exceeds 100.
        /// </summary>
        public void PlaceDynamite(Vector3 position,int count)
            {
            bombList.Add(new Block(
                   position,
                   new Vector3(0.8f, 0.55f, 1),
                   23, 0,
                   MeshList, count));
            collect_s.Play(soundvolume, 1f, 0f);
            }
        /// <summary>
        /// Prepares a loaded level for play. Blocks are moved out of blockList by role, with i
        /// stepped back after each removal. The bounds are updated before any removal, so they
        /// include blocks that end up in other lists.
        /// </summary>
        public void BuildLevelForGame()
            {

            MinX = MinY = 9999;
            MaxX = MaxY = -9999;
            for (int i = 0; i < blockList.Count(); i++)
                {
                Block obj = blockList[i];
                if (obj.position.X > MaxX) MaxX = obj.position.X;
                if (obj.position.X < MinX) MinX = obj.position.X;
                if (obj.position.Y > MaxY) MaxY = obj.position.Y;
                if (obj.position.Y < MinY) MinY = obj.position.Y;
                // Outside preShow, kind 31 blocks become animated enemies; in preShow they stay in
                // blockList.
                if (obj.kind == 31)
                  {
                    if (!preShow)
                      {
                      obj.frameMesh = new FrameModel(0.12f);
                      foreach (Model frame in this.skeletMesh.frameList)
                         obj.frameMesh.AddFrame(frame);
                      obj.frameMesh.SetFrame(RND.Next(0, skeletMesh.frameList.Count));
                      obj.energy = 2;
                      enemysList.Add(obj);
                      blockList.RemoveAt(i--);
                      }
                  }
                // A kind 18 block with id 255 only carries the level name, which LoadLevel has
                // already read, so it is dropped. Signs with id 254 become one-time dialogs.
                if (obj.kind == 18 && obj.id == 255)
                    {
                    blockList.RemoveAt(i--);
                    }
                if (obj.kind == 18 && obj.id == 254)
                    {
                    dialogsList.Add(obj);
                    blockList.RemoveAt(i--);
                    }
                if (obj.blockType == Block.BlockType.NPC)
                    {
                    if (!preShow)
                      {
                      dialogsList.Add(obj);
                      obj.frameMesh = new FrameModel(0.2f);
                      foreach (Model frame in this.NPCMesh.frameList)
                         obj.frameMesh.AddFrame(frame);
                      obj.frameMesh.SetFrame(RND.Next(0, NPCMesh.frameList.Count));
                      obj.scale = new Vector3(0.5f, 0.6f, 0.5f);
                      NPCList.Add(obj);
                      blockList.RemoveAt(i--);
                      }
                    }

                // Kinds 22 and 36 stay in blockList and also gain a kind 4 pickup at the same
                // spot, which counts toward TotalGold.
                if (obj.kind == 36 || obj.kind == 22)
                    {
                    objList.Add(new Block(obj.position, new Vector3(0.4f, 0.4f, 0.2f), 4, 0, MeshList));
                    TotalGold++;
                    }
                if (obj.kind == 4)
                    {
                    objList.Add(obj);
                    blockList.RemoveAt(i--);
                    TotalGold++;
                    }
                if (obj.kind == 15)
                    {
                    obj.IsFixed = true;
                    objList.Add(obj);
                    blockList.RemoveAt(i--);
                    TotalGold++;
                    }
                if (obj.kind == 5)
                    {
                    objList.Add(obj);
                    blockList.RemoveAt(i--);
                    }
                if (obj.kind == 23)
                    {
                    objList.Add(obj);
                    blockList.RemoveAt(i--);
                    }
                if (obj.kind == 6)
                    {
                    wpList.Add(obj);
                    blockList.RemoveAt(i--);
                    }
                // In preShow, all enemy kinds are dropped, and continue skips the generator tests
                // for them.
                if (preShow)
                    {
                    if (obj.kind == 19 || obj.kind == 20 || obj.kind == 28)
                        {
                        blockList.RemoveAt(i--);
                        continue;
                        }
                    }

                if (obj.kind == 20 && obj.scale.X<0.5f)
                    {
                    generatorsList.Add(obj);
                    blockList.RemoveAt(i--);
                    }

               // Small shooters become generators with count -200, which delays their first spawn
               // by 200 frames.
               if (obj.kind == 19 || obj.kind == 28)
                    if (obj.scale.X < 0.5f)
                        {
                        obj.count = -200;
                        generatorsList.Add(obj);
                        blockList.RemoveAt(i--);
                        }
                }

            // Runs after the split, so only blocks still in blockList change kind, and before the
            // instance build, so the arrays are sized by the remapped kinds.
            RemapWorld();

            //Build instanced mesh
            {
                // The first instance build. Unlike Update, it applies the level rotation to every
                // block, enemies included.
                int[] blockTypes = new int[InstancedMeshList.Count];

                foreach (var block in blockList)
                    blockTypes[block.kind]++;

                instanceTransforms.Clear();

                int j = 0;
                foreach (var iModel in this.InstancedMeshList)
                    {
                    instanceTransforms.Add(new Matrix[blockTypes[j]]);
                    j++;
                    }


                int[] allTypes = new int[InstancedMeshList.Count];
                foreach (var block in blockList)
                    {
                    instanceTransforms[block.kind][allTypes[block.kind]] = rotation * Matrix.CreateRotationY(MathHelper.ToRadians(block.angle)) * Matrix.CreateScale(block.scale.X, block.scale.Y, block.scale.Z) * Matrix.CreateTranslation(block.position);
                    allTypes[block.kind]++;
                    }
            }

            }

        /// <summary>
        /// Sets position to origin transformed by rotation for every non-fixed block in blockList,
        /// objList, wpList, enemysList, NPCList and dialogsList; shots, bombs and generators aren't
        /// touched. Outside preShow, hero.origin is recomputed from hero.position with the same
        /// matrix; dialogs and small enemies aim at that value.
        /// </summary>
        public void TurnBlocks(Matrix rotation)
           {

           if (!preShow)
            hero.origin= (Matrix.CreateTranslation(hero.position) * rotation).Translation;

           foreach (Block obj in blockList)
              {
               if (!obj.IsFixed)
                obj.position = (Matrix.CreateTranslation(obj.origin) * rotation).Translation;
              }

           foreach (Block obj in objList)
                {
                if (!obj.IsFixed)
                   {
                    obj.position = (Matrix.CreateTranslation(obj.origin) * rotation).Translation;
                    // While the level rotates, draw_position follows too, because the bobbing in
                    // Update that normally sets it is paused.
                    if (rotating)
                        obj.draw_position = (Matrix.CreateTranslation(obj.origin) * rotation).Translation;
                   }
                }

           foreach (Block obj in wpList)
                {
                if (!obj.IsFixed)
                    {
                    obj.position = (Matrix.CreateTranslation(obj.origin) * rotation).Translation;
                    }
                }

           foreach (Block obj in enemysList)
                {
                if (!obj.IsFixed)
                    {
                    obj.position = (Matrix.CreateTranslation(obj.origin) * rotation).Translation;
                    }
                }

           foreach (Block obj in NPCList)
                {
                if (!obj.IsFixed)
                    {
                    obj.position = (Matrix.CreateTranslation(obj.origin) * rotation).Translation;
                    }
                }

           foreach (Block obj in dialogsList)
                {
                if (!obj.IsFixed)
                    {
                    obj.position = (Matrix.CreateTranslation(obj.origin) * rotation).Translation;
                    }
                }

           }
        /// <summary>
        /// Draws each block with its own model, then labels every non-zero id at its projected
        /// screen point at 60% opacity, then draws the hero's type label and the hero.
        /// </summary>
        public void DrawEditorMode(Camera camera, Matrix rotation, SpriteBatch spriteBatch, SpriteFont font, GraphicsDevice graphicsDevice)
            {
            Vector3 v1=Vector3.Zero;

            foreach (Block block in blockList)
                {
                block.Draw(camera,rotation);
                }

            spriteBatch.Begin();
            foreach (Block block in blockList)
                {
                 Viewport viewport = graphicsDevice.Viewport;
                 v1 = viewport.Project(block.position, camera.projection, camera.view, Matrix.Identity);
                 if (block.id != 0)
                     spriteBatch.DrawString(font, block.id.ToString(), new Vector2(v1.X, v1.Y), new Color(255, 255, 255, 0.6f));
                }
            foreach (Block block in enemysList)
                {
                 Viewport viewport = graphicsDevice.Viewport;
                 v1 = viewport.Project(block.position, camera.projection, camera.view, Matrix.Identity);
                 if (block.id != 0)
                     spriteBatch.DrawString(font, block.id.ToString(), new Vector2(v1.X, v1.Y), new Color(255, 255, 255, 0.6f));
                }

           v1 = graphicsDevice.Viewport.Project(this.hero.position, camera.projection, camera.view, Matrix.Identity);
           spriteBatch.DrawString(font, "Stanger #" + hero.type.ToString(), new Vector2(v1.X, v1.Y), new Color(255, 255, 255, 0.6f));               

            spriteBatch.End();

            hero.Draw(camera);

            }

        /// <summary>
        /// Draws only when neither preShow nor credits is set: the hero's phantom, and every
        /// visible id 255 pickup at its draw_position.
        /// </summary>
        public void DrawPhantoms(Camera camera,Matrix rotation, bool credits)
            {
            if (!preShow)
                if (!credits)
                {
                hero.DrawPhantom(camera, has_vertical);

                foreach (Block block in objList)
                    {
                    if (block.hide_count >= 0)
                        if (block.id == 255)
                            {
                            block.DrawPhantomed(camera, rotation, block.draw_position);
                            }
                    }
                }
            }

        /// <summary>
        /// Draw order: visible pickups below id 255; animated enemies and NPCs outside preShow;
        /// shots; bombs; one instanced draw per kind using the matrices from the last Update or
        /// BuildLevelForGame; and the hero last. A dead kind 31 enemy shrinking by 0.9 per frame
        /// from scale 1 is hidden after 22 frames (0.9^22 ≈ 0.098).
        /// </summary>
        public void DrawGameMode(Camera camera, Matrix rotation, bool credits)
            {
            foreach (Block block in objList)
                {
                if (block.hide_count >= 0)
                    if (block.id < 255)
                       {
                       block.Draw(camera,rotation,block.draw_position);
                       }
                }

            if (!preShow)
            foreach (Block block in enemysList)
                {
                if (block.scale.X>0.1f)
                  block.frameMesh.Draw(camera, block.position, block.scale, rotation);
                }

            if (!preShow)
            foreach (Block block in NPCList)
                {
                 block.frameMesh.Draw(camera, block.position, block.scale, rotation);
                }


            foreach (Block block in shotsList)
                {
                block.Draw(camera,rotation);
                }
            foreach (Block block in bombList)
                {
                // TurnBlocks doesn't move bombList, and bombs are drawn with an identity rotation.
                block.Draw(camera, Matrix.Identity);
                }

            {
                int j = 0;
                foreach (var iModel in this.InstancedMeshList)
                {
                    iModel.DrawInstances(instanceTransforms[j], camera.view, camera.projection);
                    j++;
                }
                if (!preShow)
                    if (!credits)
                    hero.Draw(camera);
            }

        }

        /// <summary>
        /// Removes every block within 0.2 of the point, not just the first, then reclassifies and
        /// redecorates the rest.
        /// </summary>
        public void DeleteBlock(Vector3 position)
            {
            for (int i = 0; i < blockList.Count; i++)
                {
                Block block = blockList[i];
                if ((block.position - position).Length() < 0.2)
                    {
                    blockList.RemoveAt(i--);
                    }
                }
            FillBlocksTypes();
            DecorateLevel();
            }

        /// <summary>
        /// Same as above but limited to blocks of the given kind, so blocks of other kinds at that
        /// spot survive.
        /// </summary>
        public void DeleteBlock(Vector3 position, int kind)
            {
            for (int i = 0; i < blockList.Count; i++)
                {
                Block block = blockList[i];
                if ((block.position - position).Length() < 0.2 && block.kind==kind)
                    {
                    blockList.RemoveAt(i--);
                    }
                }
            FillBlocksTypes();
            DecorateLevel();
            }

        /// <summary>
        /// File layout: camera_distance as a float; has_horizontal and has_vertical as bytes; hero
        /// position as three floats; hero type as a byte; block count as a float; then, per block,
        /// six floats for position and scale, kind and id as bytes, and a length-prefixed string
        /// for Sign and NPC blocks. LoadLevel reads the same order, so both must change together.
        /// Only blockList is written, so blocks that BuildLevelForGame moved into other lists are
        /// not saved.
        /// </summary>
        public void SaveLevel(int num)
            {
            BinaryWriter bin = new BinaryWriter(File.Open(Path.Combine("Content/levels/level" + num + ".lvl"), FileMode.Create));

            bin.Write(camera_distance);
            bin.Write((byte)has_horizontal);
            bin.Write((byte)has_vertical);

            bin.Write(hero.position.X);
            bin.Write(hero.position.Y);
            bin.Write(hero.position.Z);
            
            bin.Write((byte)this.hero.type);
            

            bin.Write((float)blockList.Count);
            foreach (Block block in blockList)
                {
                bin.Write(block.position.X);
                bin.Write(block.position.Y);
                bin.Write(block.position.Z);
                bin.Write(block.scale.X);
                bin.Write(block.scale.Y);
                bin.Write(block.scale.Z);
                // kind and id are stored as bytes, so values over 255 wrap.
                bin.Write((byte)block.kind);
                bin.Write((byte)block.id);
                // LoadLevel reads text for kinds 18, 29 and 30, which FillBlocksTypes maps to Sign
                // and NPC. The two tests stay in line only while that mapping holds.
                if (block.blockType==Block.BlockType.Sign || block.blockType == Block.BlockType.NPC)
                    bin.Write(block.text);
                }
            bin.Close();
            }

        /// <summary>
        /// lvl is an index into levelsOrder, and the result is a level number. With levelsOrder {7,
        /// 3, 9}, GetNextLevel(0) is 3, while GetNextLevel(2), at the last index, returns 2, the
        /// index itself.
        /// </summary>
        public int GetNextLevel(int lvl)
           {
           if (lvl<levelsOrder.Count()-1)
                return levelsOrder[lvl + 1];
           else
                return lvl;
           }
        /// <summary>
        /// Mirrors GetNextLevel: for the same list, GetPrevLevel(2) is 3, and index 0 returns 0.
        /// </summary>
        public int GetPrevLevel(int lvl)
           {
           if (lvl > 0)
              return levelsOrder[lvl - 1];
           else
              return lvl;
           }

        /// <summary>
        /// Reverse lookup from level number to index. If a number appears twice, the later index
        /// wins.
        /// </summary>
        public int GetBaseLevel(int lvl)
           {
           int r = 0;
           // An unmatched level yields index 0, which counts as world 1.
           for (int i = 0; i < levelsOrder.Count(); i++)
              {
              if (levelsOrder[i] == lvl) r = i;
              }
           return r;
           }

        /// <summary>
        /// Applies the same index-to-world rule as RemapWorld without changing any block.
        /// </summary>
        public int GetWorld(int lvl)
           {
           int r = 1;
           if (GetBaseLevel(lvl)>15) r = 3;
           if (GetBaseLevel(lvl) > 30) r = 2;
           return r;
           }
        
        /// <summary>
        /// Returns the level number at index lvl. An index outside the list throws.
        /// </summary>
        public int GetLevel(int lvl)
            {
            return levelsOrder[lvl];
            }
        /// <summary>
        /// Reads one integer per line from a fixed file in the levels folder; a line that isn't a
        /// number makes Convert.ToInt16 throw. The list is then emptied unless the entries at
        /// indices 1 to 7 equal a fixed sequence.
        /// </summary>
        public void LoadLevelsOrder(string playlist)
            {
            int n = 0;
            levelsOrder.Clear();
            string currentLine;
            StreamReader levelFile = new StreamReader(TitleContainer.OpenStream("Content/levels/level80.lvl"));
            while ((currentLine = levelFile.ReadLine()) != null)
                {
                levelsOrder.Add(Convert.ToInt16(currentLine));
                n++;
                }
            if (levelsOrder[1] != 1 || levelsOrder[2] != 4 || levelsOrder[3] != 15 || levelsOrder[4] != 10 || levelsOrder[5] != 5 || levelsOrder[6] != 22 || levelsOrder[7] != 28)
                levelsOrder.Clear();
            levelFile.Close();
            }
        /// <summary>
        /// Returns one less than the number of .lvl files in Content/levels. The order file read by
        /// LoadLevelsOrder is in that folder and matches the pattern.
        /// </summary>
        public int GetLevelsCount()
            {
            DirectoryInfo dir = new DirectoryInfo("Content/levels");
            FileInfo []fi = dir.GetFiles("*.lvl");
            return fi.Count() - 1;
            }
        /// <summary>
        /// Clears the level, reads the layout written by SaveLevel into blockList, and tags the
        /// blocks with FillBlocksTypes; BuildLevelForGame isn't called here. A missing file is
        /// caught and logged, which leaves the level empty after FreeAll. Other read errors
        /// propagate.
        /// </summary>
        public void LoadLevel(int num)
           {
           level_name = "Untitled Level";
           levelNum = num;
           this.dialog_show = false;
           FreeAll();
           menucount = 0;
           string trial = "";
           if (this.trial && num == 28) trial = "t";
           GC.Collect();
           try
            {
            BinaryReader bin = new BinaryReader(TitleContainer.OpenStream("Content/levels/" + trial + "level" + num + ".lvl"));

            camera_distance = bin.ReadSingle();
            has_horizontal = bin.ReadByte();
            has_vertical = bin.ReadByte();

            // In preShow, the hero fields are still read and discarded so the stream stays aligned
            // with the block data.
            if (!preShow)
                {
                hero.position.X = bin.ReadSingle();
                hero.position.Y = bin.ReadSingle();
                hero.position.Z = bin.ReadSingle();
                this.hero.type = bin.ReadByte();
                }
            else
                {
                bin.ReadSingle();
                bin.ReadSingle();
                bin.ReadSingle();
                bin.ReadByte();
                }
            // The count is read as a float, matching SaveLevel, and the loop compares it against
            // an int counter.
            float count = bin.ReadSingle();
            for (int i = 0; i < count; i++)
                {
                Vector3 position = Vector3.Zero;
                Vector3 size = Vector3.One;
                position.X = bin.ReadSingle();
                position.Y = bin.ReadSingle();
                position.Z = bin.ReadSingle();
                size.X = bin.ReadSingle();
                size.Y = bin.ReadSingle();
                size.Z = bin.ReadSingle();
                int kind = bin.ReadByte();
                int id = bin.ReadByte();
                string text = "";
                if (kind == 18 || kind == 29 || kind == 30)
                    {
                    text = bin.ReadString();
                    // The text of an id 255 block becomes the level name. BuildLevelForGame later
                    // removes that block if it is kind 18.
                    if (id == 255)
                        level_name = text;
                    }
                blockList.Add(new Block(position, size, kind, id, MeshList, text));
                }
            bin.Close();
            this.FillBlocksTypes();
            }
            catch (FileNotFoundException)
            {
                Console.WriteLine("File Not Found");
            }
            }

        } //end class

   } //end namespace
