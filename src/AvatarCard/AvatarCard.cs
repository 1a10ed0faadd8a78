/*
 * Renders avatars offscreen into small transparent textures that callers then draw as sprites.
 * AvatarCard shows an animated avatar next to a spinning tick or cross model that follows a ready
 * flag, and it falls back to the gamer picture when the avatar description is invalid.
 * AvatarSpriteCard crosses the screen carrying a bowler model fixed to one bone; after AvatarHit
 * the model flies off and the avatar switches to running. For both classes, AvatarDescription and
 * AvatarRenderer must be assigned before Initialize, which creates a 295x166 render target. Each
 * Update call advances the animation, draws into that target, rebinds the back buffer and exposes
 * the target as CurrentFrame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace AvatarBanker
{

    /// <summary>
    /// Initialize reads the body type and sets the renderer's matrices, so it must run after both
    /// public fields are assigned. Update then redraws the whole card on every call.
    /// </summary>
    class AvatarCard
    {
        #region Fields

        /// <summary>
        /// Pixel size of the offscreen texture; the frame handed back through CurrentFrame has
        /// exactly this size.
        /// </summary>
        const int AVATARIMAGEWIDTH = 295;
        const int AVATARIMAGEHEIGHT = 166;

        public AvatarDescription AvatarDescription;
        public AvatarRenderer AvatarRenderer;
        public AvatarBlendedAnimation BlendedAvatarAnimation;

        public RenderTarget2D RenderTarget;
        public PlayerIndex PlayerIndex;
        public Texture2D CurrentFrame;
        public AvatarAnimationPreset lastPreset;

        public string GamerTag;
        public Texture2D GamerPic;

        Model tick;
        Model cross;
        Model status;

        public Vector3 Rotation = Vector3.Zero;
        public Vector3 Position = Vector3.Zero;
        /// <summary>
        /// Spin angle of the status model in radians, grown by 0.02 per Update call, so the spin
        /// speed follows the frame rate rather than elapsed time.
        /// </summary>
        float statusYRotations;
        #endregion

        public void Initialize(GraphicsDevice graphics, ContentManager content)
        {
            // Male bodies get Stand7, and every other body type gets FemaleLaugh.
            if (AvatarDescription.BodyType == AvatarBodyType.Male)
            {
                lastPreset = AvatarAnimationPreset.Stand7;
            }
            else
            {
                lastPreset = AvatarAnimationPreset.FemaleLaugh;
            }


            //Set the default blended animation
            BlendedAvatarAnimation = new AvatarBlendedAnimation(new AvatarAnimation(lastPreset));

            //Set position of model in 3D space
            
            Rotation = new Vector3(0, MathHelper.ToRadians(180), 0);
            AvatarRenderer.World = Matrix.CreateRotationY(Rotation.Y) * Matrix.CreateScale(1.4f);


            // The aspect ratio comes from the current viewport, not from the 295x166 target, so
            // the image in the card is distorted unless the two ratios match.
            AvatarRenderer.Projection = Matrix.CreatePerspectiveFieldOfView(
                                                MathHelper.ToRadians(45.0f), graphics.Viewport.AspectRatio,
                                                0.01f, 200.0f);

            // The camera sits 3 units out on Z at height 1.2 and looks level along -Z.
            AvatarRenderer.View = Matrix.CreateLookAt(new Vector3(0, 1.2f, 3f), new Vector3(0, 1.2f, 0f), Vector3.Up);

            tick = content.Load<Model>(@"Assets\3DModels\status\tick");
            cross = content.Load<Model>(@"Assets\3DModels\status\cross");
            // The cross shows until the first Update picks a model from the ready flag.
            status = cross;
            PresentationParameters pp = graphics.PresentationParameters;
            // Depth24 lets the avatar and the status mesh hide each other correctly.
            // DiscardContents keeps nothing across target switches, and Update clears the target
            // after every bind.
            RenderTarget = new RenderTarget2D(graphics, AVATARIMAGEWIDTH, AVATARIMAGEHEIGHT, false,
                SurfaceFormat.Color, DepthFormat.Depth24, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
        }

        /// <summary>
        /// This method both animates and renders, so it must be called where render targets may be
        /// switched, and it leaves the back buffer bound.
        /// </summary>
        public void Update(GameTime gameTime, GraphicsDevice graphics, bool ready, SpriteBatch spriteBatch, SpriteFont font)
        {
            BlendedAvatarAnimation.Update(gameTime.ElapsedGameTime, true);
            graphics.BlendState = BlendState.NonPremultiplied;
            graphics.SetRenderTarget(RenderTarget);
            // With a transparent clear and non-premultiplied blending, only the avatar and
            // overlays cover whatever the card is later drawn over.
            graphics.Clear(Color.Transparent);
            
            AvatarRenderer.Draw(BlendedAvatarAnimation.BoneTransforms, BlendedAvatarAnimation.Expression);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            string ready_string = GamerTag;

            if (ready)
            {
                ready_string += " Ready";
            }
            else
            {
                ready_string += " Not Ready";
            }

            // The gamer picture is drawn only as a fallback, when the description is invalid and a
            // picture was supplied.
            if (AvatarDescription.IsValid == false && GamerPic != null)
            {
                spriteBatch.Draw(GamerPic, new Vector2(100, 0), Color.White);
            }

            spriteBatch.End();
            
            statusYRotations += 0.02f;

            if (ready)
                status = tick;
            else
                status = cross;

            Matrix[] bones = new Matrix[status.Bones.Count];
            status.CopyAbsoluteBoneTransformsTo(bones);

            foreach (ModelMesh mesh in status.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    // Scale is applied last, so it shrinks the translation as well: (25, 70, 10)
                    // times 0.025 puts the mesh near (0.625, 1.75, 0.25). Because the Y rotation
                    // precedes the translation, the model spins in place.
                    effect.World = bones[mesh.ParentBone.Index]
                                * Matrix.CreateRotationY(statusYRotations)
                                * Matrix.CreateTranslation(new Vector3(25, 70, 10))
                                * Matrix.CreateScale(0.025f);

                    // Reusing the avatar's camera keeps the status model in the same view as the
                    // avatar.
                    effect.View = AvatarRenderer.View;
                    effect.Projection = AvatarRenderer.Projection;
                }
                mesh.Draw();
            }
            // Unbinding the target sends drawing back to the back buffer. CurrentFrame refers to
            // the same target object, so its pixels change on the next Update.
            graphics.SetRenderTarget(null);
            
            CurrentFrame = RenderTarget;
        }
    }

    /// <summary>
    /// An avatar sprite that walks across the screen carrying the bowler model on one bone.
    /// CompareTo orders instances by screen Y.
    /// </summary>
    class AvatarSpriteCard : IComparable<AvatarSpriteCard>
    {
        #region Fields

        const int AVATARIMAGEWIDTH = 295;
        const int AVATARIMAGEHEIGHT = 166;
        const float BOWLERSCALE = 0.1f;
        /// <summary>
        /// The walking speed in pixels per frame is drawn from this range, with both ends included.
        /// </summary>
        const int MINMOVESPEED = 1;
        const int MAXMOVESPEED = 3;
        /// <summary>
        /// Run speed is the walking speed times 2.5; for example, 2 becomes 5 pixels per frame.
        /// </summary>
        const float RUNMULTIPLIER = 2.5f;

        /// <summary>
        /// Range for the starting screen height; MAXY itself is never picked, because Random.Next
        /// excludes its upper bound.
        /// </summary>
        const int MINY = 410;
        const int MAXY = 510;
        /// <summary>
        /// Used both as the default walking speed and as the per-frame step of the bowler model
        /// during flip-away.
        /// </summary>
        const float MOVESPEED = 3;
        const float Z = 0;

        public Vector3 Rotation = Vector3.Zero;
        public Vector2 Position = Vector2.Zero;

        public AvatarDescription AvatarDescription;
        public AvatarRenderer AvatarRenderer;
        public CustomAvatarAnimation.CustomAvatarAnimationPlayer RunAnimation;
        public CustomAvatarAnimation.CustomAvatarAnimationPlayer WalkAnimation;
        public CustomAvatarAnimation.CustomAvatarAnimationPlayer StarJumpAnimation;

        AvatarExpression customExpression = new AvatarExpression();

        public RenderTarget2D RenderTarget;

        public Texture2D CurrentFrame;

        public AvatarMode CurrentMode;

        /// <summary>
        /// Holds the world matrix of each avatar bone for the current pose, filled by
        /// BonesToWorldSpace and used to attach the bowler model.
        /// </summary>
        List<Matrix> bonesWorldSpace;

        Model bowlerModel;

        Matrix view;
        Matrix projection;

        float avatarMoveSpeed = MOVESPEED;
        Vector3 bowlerPosition = Vector3.Zero;
        /// <summary>
        /// Position and target start equal, so the bowler model stays still until AvatarHit moves
        /// the target.
        /// </summary>
        Vector3 bowlerTarget = Vector3.Zero;

        public SpriteEffects Effects;

        Random random = new Random();

        /// <summary>
        /// A 29x20 box near the frame centre. For example, a 295x166 frame at (100, 450),
        /// unflipped, gives x = 100 + 147 - 19 = 228 and y = 450 + 83 - 35 = 498. Flipped cards
        /// shift it 11 pixels right, and before the first rendered frame the box is empty.
        /// </summary>
        public Rectangle HitRect
        {
            get
            {
                if (CurrentFrame != null)
                {
                    int oneEighty = -19;
                    if (Effects == SpriteEffects.FlipHorizontally)
                        oneEighty = -8;
                    return new Rectangle((int)Position.X + CurrentFrame.Width / 2 + oneEighty, (int)Position.Y + CurrentFrame.Height / 2 - 35, 29, 20);
                }
                else
                    return new Rectangle(0, 0, 0, 0);
            }
        }
        /// <summary>
        /// Same x and width as HitRect, but it starts 20 pixels lower, directly beneath it, and is
        /// 100 pixels tall.
        /// </summary>
        public Rectangle MissRect
        {
            get
            {
                if (CurrentFrame != null)
                {
                    int oneEighty = -19;
                    if (Effects == SpriteEffects.FlipHorizontally)
                        oneEighty = -8;
                    return new Rectangle((int)Position.X + CurrentFrame.Width / 2 + oneEighty, (int)Position.Y + CurrentFrame.Height / 2 - 35 + 20, 29, 100);
                }
                else
                    return new Rectangle(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// AvatarHit sets flipAway and IsHit, and nothing here clears them; drawBowler turns off
        /// when the flip-away ends.
        /// </summary>
        bool drawBowler = true;
        bool flipAway = false;
        public bool IsHit = false;

        #endregion

        /// <summary>
        /// Walk and Run move the sprite sideways; Stop and StarJump leave Position unchanged.
        /// </summary>
        public  enum AvatarMode
        {
            Walk,
            Stop,
            Run,
            StarJump
        }

        /// <summary>
        /// view and projection are used only for the bowler model; the avatar itself uses the
        /// renderer camera set in Initialize.
        /// </summary>
        public AvatarSpriteCard(Matrix view, Matrix projection)
        {
            this.view = view;
            this.projection = projection;

            bowlerPosition = new Vector3(-0.75f, 28, Z);
            bowlerTarget = new Vector3(-0.75f, 28, Z);

            // Result 0 starts 50 pixels left of the screen, flipped, and moves right. Result 1
            // starts 50 pixels past x = 1280 and moves left.
            switch (random.Next(2))
            {
                case 0:
                    Position.X = -50;
                    Effects = SpriteEffects.FlipHorizontally;
                    break;

                case 1:
                    Position.X = 1280 + 50;
                    Effects = SpriteEffects.None;
                    break;
            }

            Position.Y = random.Next(MINY, MAXY);
            // Adding 1 makes MAXMOVESPEED reachable, so the speed is 1, 2 or 3.
            avatarMoveSpeed = random.Next(MINMOVESPEED, MAXMOVESPEED + 1);
        }

        public void Initialize(GraphicsDevice graphics, ContentManager content)
        {
            // Adds to the current rotation, so each further call turns the avatar another 90
            // degrees.
            Rotation.Y += MathHelper.ToRadians(90);
            bowlerModel = content.Load<Model>(@"Assets\3DModels\banks\bowler");

            //Set position of model in 3D space
            AvatarRenderer.World = Matrix.CreateRotationY(Rotation.Y);

            AvatarRenderer.Projection = Matrix.CreatePerspectiveFieldOfView(
                                                MathHelper.ToRadians(45.0f), graphics.Viewport.AspectRatio,
                                                0.01f, 200.0f);

            AvatarRenderer.View = Matrix.CreateLookAt(new Vector3(0, 1.2f, 3f), new Vector3(0, 1.2f, 0f), Vector3.Up);

            // Filled with identity matrices because BonesToWorldSpace assigns by index, and a List
            // indexer cannot add elements.
            bonesWorldSpace = new List<Matrix>(AvatarRenderer.BoneCount);

            for (int i = 0; i < AvatarRenderer.BoneCount; i++)
            {
                bonesWorldSpace.Add(Matrix.Identity);
            }


            PresentationParameters pp = graphics.PresentationParameters;
            RenderTarget = new RenderTarget2D(graphics, AVATARIMAGEWIDTH, AVATARIMAGEHEIGHT, false,
                SurfaceFormat.Color, DepthFormat.Depth24, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);

        }

        public void Update(GameTime gameTime, GraphicsDevice graphics, SpriteBatch spriteBatch)
        {
            #region Flip Away

            // Each axis steps MOVESPEED toward the target. An axis whose gap is not a multiple of
            // 3 overshoots and then bounces around the target by one step.
            if (flipAway == true)
            {
                if (bowlerPosition.X > bowlerTarget.X)
                {
                    bowlerPosition.X -= MOVESPEED;
                }
                else if (bowlerPosition.X < bowlerTarget.X)
                {
                    bowlerPosition.X += MOVESPEED;
                }

                if (bowlerPosition.Y > bowlerTarget.Y)
                {
                    bowlerPosition.Y -= MOVESPEED;
                }
                else if (bowlerPosition.Y < bowlerTarget.Y)
                {
                    bowlerPosition.Y += MOVESPEED;
                }

                if (bowlerPosition.Z > bowlerTarget.Z)
                {
                    bowlerPosition.Z -= MOVESPEED;
                }
                else if (bowlerPosition.Z < bowlerTarget.Z)
                {
                    bowlerPosition.Z += MOVESPEED;
                }

                // After one AvatarHit from the start point the target is (39.25, 133, 70). On
                // frame 35, Y arrives exactly while X and Z sit 1 unit off (distance about 1.41),
                // so the model vanishes and running begins. flipAway stays set, so this check
                // keeps passing and forces Run every frame after that.
                if (Vector3.Distance(bowlerTarget, bowlerPosition) <= MOVESPEED)
                {
                    drawBowler = false;
                    CurrentMode = AvatarMode.Run;
                }

            }
            #endregion

            #region Details

            // Until the description is valid and the renderer is loaded, nothing moves or renders,
            // and CurrentFrame keeps its last value.
            if (AvatarDescription.IsValid == true && AvatarRenderer != null && AvatarRenderer.IsLoaded == true)
            {
                if (Effects == SpriteEffects.None)
                {
                    if (CurrentMode == AvatarMode.Walk)
                    {
                        Position.X -= avatarMoveSpeed;
                    }
                    else if (CurrentMode == AvatarMode.Run)
                    {
                        Position.X -= avatarMoveSpeed * RUNMULTIPLIER;
                    }


                }
                else
                {
                    if (CurrentMode == AvatarMode.Walk)
                    {
                        Position.X += avatarMoveSpeed;
                    }
                    else if (CurrentMode == AvatarMode.Run)
                    {
                        Position.X += avatarMoveSpeed * RUNMULTIPLIER;
                    }
                }

                // Only the active mode's animation advances. In Stop none does, so the bone
                // matrices stay as they were.
                if (CurrentMode == AvatarMode.Walk)
                {
                    WalkAnimation.Update(gameTime.ElapsedGameTime, true);
                    BonesToWorldSpace(AvatarRenderer, WalkAnimation.BoneTransforms, bonesWorldSpace);

                }
                else if (CurrentMode == AvatarMode.Run)
                {
                    RunAnimation.Update(gameTime.ElapsedGameTime, true);
                    BonesToWorldSpace(AvatarRenderer, RunAnimation.BoneTransforms, bonesWorldSpace);
                }
                else if (CurrentMode == AvatarMode.StarJump)
                {
                    StarJumpAnimation.Update(gameTime.ElapsedGameTime, true);
                    BonesToWorldSpace(AvatarRenderer, StarJumpAnimation.BoneTransforms, bonesWorldSpace);
                }
                #endregion

                graphics.BlendState = BlendState.NonPremultiplied;
                graphics.SetRenderTarget(RenderTarget);
                graphics.Clear(Color.Transparent);

                #region Draw Card

                // Stop draws the walk pose without advancing it, so the avatar freezes mid-step.
                if (CurrentMode == AvatarMode.Run)
                {
                    AvatarRenderer.Draw(RunAnimation.BoneTransforms, customExpression);
                }
                else if (CurrentMode == AvatarMode.Walk || CurrentMode == AvatarMode.Stop)
                {
                    AvatarRenderer.Draw(WalkAnimation.BoneTransforms, customExpression);
                }
                else if (CurrentMode == AvatarMode.StarJump)
                {
                    AvatarRenderer.Draw(StarJumpAnimation.BoneTransforms, customExpression);
                }

                if(drawBowler)
                {
                    Matrix[] bones = new Matrix[bowlerModel.Bones.Count];
                    bowlerModel.CopyAbsoluteBoneTransformsTo(bones);

                    // Translation comes before rotation and scale, so the offset is turned 90
                    // degrees about Y and shrunk tenfold; its Y of 28 becomes 2.8 in bone space.
                    Matrix bowlerPositionMatrix = Matrix.CreateTranslation(bowlerPosition) * Matrix.CreateRotationY(MathHelper.ToRadians(90)) * Matrix.CreateScale(BOWLERSCALE);

                    foreach (ModelMesh mesh in bowlerModel.Meshes)
                    {
                        foreach (BasicEffect effect in mesh.Effects)
                        {
                            effect.EnableDefaultLighting();
                            // Multiplying by bone 19's world matrix makes the model follow that
                            // bone as the animation plays; the renderer must have more than 19
                            // bones.
                            effect.World = bowlerPositionMatrix * bonesWorldSpace[19];
                            effect.View = view;
                            effect.Projection = projection;
                        }
                        mesh.Draw();
                    }
                }
                graphics.SetRenderTarget(null);
                CurrentFrame = RenderTarget;
                #endregion
            }
        }

        // Makes sure the attached accessories are animated to match the avatar's body.
        static void BonesToWorldSpace(AvatarRenderer renderer, IList<Matrix> boneTransforms,
                                      List<Matrix> boneToUpdate)
        {
            IList<Matrix> bindPose = renderer.BindPose;
            // This holds the animation bone transforms passed in.
            IList<Matrix> inverseBindPose = boneTransforms;

            IList<int> parentBones = renderer.ParentBones;

            // Each bone's world matrix is its animated transform, then its bind pose, then its
            // parent's world matrix; root bones (parent -1) use the renderer's World. A parent
            // entry is current only if that parent was handled earlier in this loop.
            for (int bone = 0; bone < AvatarRenderer.BoneCount; bone++)
            {
                Matrix parentTransform = (parentBones[bone] != -1) ? boneToUpdate[parentBones[bone]] : renderer.World;
                boneToUpdate[bone] = Matrix.Multiply(Matrix.Multiply(inverseBindPose[bone], bindPose[bone]), parentTransform);
            }
        }
        /// <summary>
        /// The offsets are added rather than assigned, so each further call pushes the target
        /// another (40, 105, 70) away.
        /// </summary>
        public void AvatarHit()
        {
            CurrentMode = AvatarMode.Stop;
            flipAway = true;
            IsHit = true;

            bowlerTarget.X += 40;
            bowlerTarget.Y += 105;
            bowlerTarget.Z += 70;
        }

        /// <summary>
        /// Sorting with this puts cards with smaller screen Y, higher on screen, first.
        /// </summary>
        public int CompareTo(AvatarSpriteCard compareCard)
        {
            return Position.Y.CompareTo(compareCard.Position.Y);
        }
    }
}
