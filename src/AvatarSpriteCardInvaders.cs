/*
 * Renders one walking avatar wearing a bowler model into a small off-screen texture on each
 * update, and moves it sideways across the screen as a target sprite. The constructor picks a
 * random side, lane and speed. Initialize must run after AvatarRenderer is assigned, because it
 * reads the renderer to set its camera, allocate the bone list and create the render target. Each
 * Update advances the current mode's animation, converts its bones to world space with
 * BonesToWorldSpace, and draws the avatar and the bowler into RenderTarget, which it then exposes
 * as CurrentFrame. AvatarHit stops the avatar and sends the bowler flying; once the bowler reaches
 * its target, the avatar switches to running, while HitRect and CompareTo read Position for
 * collision and ordering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using CustomAvatarAnimation;

namespace AvatarBanker
{

    class AvatarSpriteCardInvaders : IComparable<AvatarSpriteCard>
    {
        #region Constants
        /// <summary>
        /// Pixel size of RenderTarget; HitRect starts from half of these, 89 by 50, as the sprite's
        /// centre.
        /// </summary>
        const int AVATARIMAGEWIDTH = 178;
        const int AVATARIMAGEHEIGHT = 100;
        /// <summary>
        /// Uniform scale applied after the bowler's translation, so bowlerPosition offsets shrink
        /// with the model: a Y of 35 becomes 2.8 in the bone's space.
        /// </summary>
        const float BOWLERSCALE = 0.08f;
        /// <summary>
        /// Inclusive bounds for each avatar's walk speed in pixels per update; the constructor adds
        /// 1 to MAXMOVESPEED because Random.Next excludes its upper bound. MAXMOVESPEED is also the
        /// bowler's per-axis step and its landing distance.
        /// </summary>
        const int MINMOVESPEED = 1;
        const int MAXMOVESPEED = 3;
        /// <summary>
        /// Running speed is the walk speed times this, so a speed of 2 gives 5 pixels per update.
        /// </summary>
        const float RUNMULTIPLIER = 2.5f;
        /// <summary>
        /// Lane range for Position.Y; Random.Next returns 410 through 509.
        /// </summary>
        const int MINY = 410;
        const int MAXY = 510;
        const float MOVESPEED = 3f;
        #endregion

        /// <summary>
        /// Stop draws the walk pose without advancing it and without moving, while StarJump
        /// animates in place, since the movement code only handles Walk and Run.
        /// </summary>
        public enum AvatarMode
        {
            Walk = 0,
            Stop,
            Run,
            StarJump,
        }

        #region Public Fields
        /// <summary>
        /// Only Y is used, as the avatar's yaw set in Initialize.
        /// </summary>
        public Vector3 Rotation = Vector3.Zero;
        public Vector2 Position = Vector2.Zero;

        public AvatarDescription AvatarDescription;
        public AvatarRenderer AvatarRenderer;
        public CustomAvatarAnimationPlayer RunAnimation;
        public CustomAvatarAnimationPlayer WalkAnimation;
        public CustomAvatarAnimationPlayer StarJumpAnimation;
        public RenderTarget2D RenderTarget;
        public Texture2D CurrentFrame;
        public AvatarMode CurrentMode = AvatarMode.Walk;

        /// <summary>
        /// World-space bone matrices, one per avatar bone; the bowler is attached to element 19 of
        /// this list.
        /// </summary>
        List<Matrix> bonesWorldSpace;
        Model bowlerModel;
        float avatarMoveSpeed = 3;
        /// <summary>
        /// The view and projection from the constructor are used only for the bowler; the avatar
        /// uses the View and Projection that Initialize sets on AvatarRenderer.
        /// </summary>
        Matrix view;
        Matrix projection;
        AvatarExpression customExpression = new AvatarExpression();
        /// <summary>
        /// The bowler's offset in its own model space, stepped toward bowlerTarget after a hit.
        /// </summary>
        Vector3 bowlerPosition = Vector3.Zero;
        Vector3 bowlerTarget = Vector3.Zero;
        public SpriteEffects Effects;
        Random random = new Random();
        /// <summary>
        /// Cleared when the flying bowler reaches its target, after which it is no longer drawn.
        /// </summary>
        bool drawBowler = true;
        /// <summary>
        /// Set by AvatarHit; while true, each Update steps the bowler toward bowlerTarget, even
        /// before the avatar has loaded.
        /// </summary>
        bool flipAway;
        public bool IsHit = false;
        #endregion

        /// <summary>
        /// Spawns either at X -50 moving right with the sprite flipped, or at X 1330 moving left
        /// unflipped; Update reads Effects to choose the direction.
        /// </summary>
        public AvatarSpriteCardInvaders(Matrix view, Matrix projection)
        {
            this.view = view;
            this.projection = projection;
            bowlerPosition = new Vector3(-0.93750006f, 35, 0);
            bowlerTarget = new Vector3(-0.93750006f, 35, 0);
            switch (random.Next(2))
            {
                case 0: Position.X = -50; Effects = SpriteEffects.FlipHorizontally; break;
                case 1: Position.X = 1330; Effects = SpriteEffects.None; break;
            }
            Position.Y = random.Next(MINY, MAXY);
            avatarMoveSpeed = random.Next(MINMOVESPEED, MAXMOVESPEED + 1);
        }

        #region Public Initialize
       
        /// <summary>
        /// This method retrieves the avatar's rendering parameters, sets the view 
        /// and projection matrices to center the avatar, and creates a render target,
        /// where the avatar will be rendered.
        /// </summary>
        public void Initialize(GraphicsDevice graphics, ContentManager content)
        {
            // Adds a half turn to the yaw, so a second call to Initialize would turn the avatar
            // back around.
            Rotation.Y += MathHelper.ToRadians(180);
            bowlerModel = content.Load<Model>("Assets\\3DModels\\banks\\bowler");

            AvatarRenderer.World = Matrix.CreateRotationY(Rotation.Y);
            AvatarRenderer.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), graphics.Viewport.AspectRatio, 0.01f, 200.0f);
            // Camera sits 3 units in front of the avatar at height 1.2, looking level at it.
            AvatarRenderer.View = Matrix.CreateLookAt(new Vector3(0, 1.2f, 3), new Vector3(0, 1.2f, 0), Vector3.Up);

            // The capacity argument alone leaves Count at 0, so the loop adds identity matrices to
            // make the indexed writes in BonesToWorldSpace valid.
            bonesWorldSpace = new List<Matrix>(AvatarRenderer.BoneCount);
            for (int i = 0; i < AvatarRenderer.BoneCount; i++)
            {
                bonesWorldSpace.Add(Matrix.Identity);
            }

            PresentationParameters pp = graphics.PresentationParameters;
            // The multisample count is copied from the back buffer; DiscardContents means the
            // target's pixels are not kept once another target is set, so Update redraws it in
            // full each time.
            this.
            RenderTarget = new RenderTarget2D(
                graphics, AVATARIMAGEWIDTH, AVATARIMAGEHEIGHT, false, SurfaceFormat.Color,
                DepthFormat.Depth24, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);

        }
        #endregion

        #region Public Update
        /// <summary>
        /// Runs every frame in this order: bowler flight, horizontal movement, animation and bone
        /// update, then off-screen rendering; any exception thrown inside is caught and ignored.
        /// </summary>
        public void Update(GameTime gameTime, GraphicsDevice graphics, SpriteBatch spriteBatch)
        {
            try
            {
                // Each axis moves 3 units toward the target per call, so an axis whose gap is not
                // a multiple of 3 overshoots and then swings between 1 short and 2 past the
                // target.
                if (flipAway)
                {
                    if (bowlerPosition.X > bowlerTarget.X)
                        bowlerPosition.X -= MAXMOVESPEED;
                    else if (bowlerPosition.X < bowlerTarget.X)
                        bowlerPosition.X += MAXMOVESPEED;
                    if (bowlerPosition.Y > bowlerTarget.Y)
                        bowlerPosition.Y -= MAXMOVESPEED;
                    else if (bowlerPosition.Y < bowlerTarget.Y)
                        bowlerPosition.Y += MAXMOVESPEED;
                    if (bowlerPosition.Z > bowlerTarget.Z)
                        bowlerPosition.Z -= MAXMOVESPEED;
                    else if (bowlerPosition.Z < bowlerTarget.Z)
                        bowlerPosition.Z += MAXMOVESPEED;

                    // From the start offset and the hit offsets of 40, 105 and 70, the Y gap
                    // closes in 35 updates, when X and Z are each 1 short, a distance of about
                    // 1.41; at 34 updates the distance is about 4.12, so the bowler lands on the
                    // 35th.
                    if (Vector3.Distance(bowlerTarget, bowlerPosition) <= MAXMOVESPEED)
                    {
                        drawBowler = false;
                        CurrentMode = AvatarMode.Run;
                    }

                }

                // Movement and rendering wait for the avatar to load; until then CurrentFrame
                // stays null and HitRect is empty.
                if (AvatarRenderer.IsLoaded)
                {
                    // Unflipped avatars start on the right and move left, and flipped ones move
                    // right.
                    if (Effects == SpriteEffects.None)
                    {
                        if (CurrentMode == AvatarMode.Walk)
                            Position.X -= avatarMoveSpeed;
                        else if (CurrentMode == AvatarMode.Run)
                            Position.X -= avatarMoveSpeed * RUNMULTIPLIER;
                    }
                    else
                    {
                        if (CurrentMode == AvatarMode.Walk)
                            Position.X += avatarMoveSpeed;
                        else if (CurrentMode == AvatarMode.Run)
                            Position.X += avatarMoveSpeed * RUNMULTIPLIER;
                    }   



                    //update our animation based on what the current mode is
                    if (CurrentMode == AvatarMode.Walk)
                    {
                        // The true argument makes the clip loop. In Stop mode none of these
                        // branches runs, so bonesWorldSpace keeps the last walk pose and the
                        // bowler stays on that frozen bone.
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


                    // before we begin, we need to set the render target on our graphics device 
                    // our from this point in time, all draw calls will be directed into our custom render target 
                    // and will take of it contents when the device is reset.

                    graphics.BlendState = BlendState.NonPremultiplied;

                    // From here until SetRenderTarget(null), draws go into the 178 by 100 target,
                    // which is cleared to transparent so that only the avatar and the bowler show
                    // when the frame is drawn as a sprite.
                    graphics.SetRenderTarget(RenderTarget);
                    graphics.Clear(Color.Transparent);


                    // Render the avatar.
                    if (CurrentMode == AvatarMode.Run)
                        AvatarRenderer.Draw(RunAnimation.BoneTransforms, customExpression);
                    else if (CurrentMode == AvatarMode.Walk || CurrentMode == AvatarMode.Stop)
                        AvatarRenderer.Draw(WalkAnimation.BoneTransforms, customExpression);
                    else if (CurrentMode == AvatarMode.StarJump)
                        AvatarRenderer.Draw(StarJumpAnimation.BoneTransforms, customExpression);

                    if (drawBowler)
                    {
                        Matrix[] transforms = new Matrix[bowlerModel.Bones.Count];
                        bowlerModel.CopyAbsoluteBoneTransformsTo(transforms);

                        // Translate, then a quarter turn about Y, then scale; the bone's world
                        // matrix is multiplied on below.
                        Matrix world = Matrix.CreateTranslation(bowlerPosition) * Matrix.CreateRotationY(MathHelper.ToRadians(90)) * Matrix.CreateScale(new Vector3(BOWLERSCALE));

                        foreach (ModelMesh mesh in bowlerModel.Meshes)
                        {
                            foreach (BasicEffect effect in mesh.Effects)
                            {
                                effect.EnableDefaultLighting();
                                // Multiplying by bonesWorldSpace[19] makes the bowler follow that
                                // bone's animated pose.
                                effect.World = world * bonesWorldSpace[19];
                                effect.View = view;
                                effect.Projection = projection;
                            }
                            mesh.Draw();
                        }
                    }

                    // Restores the back buffer; CurrentFrame refers to the same object as
                    // RenderTarget, since RenderTarget2D is a Texture2D.
                    graphics.SetRenderTarget(null);
                    CurrentFrame = RenderTarget;
                }
            }
            catch (Exception) { }
        }
        #endregion


        #region Private Update

        /// <summary>
        /// Calculates World space bone transforms given skeleton bone transforms.
        /// CustomAvatarAnimationPlayer exposes skeleton space bone transforms.
        /// To compute the final world space transform use this function.
        /// </summary>
        private static void BonesToWorldSpace(AvatarRenderer renderer, IList<Matrix> boneTransforms, List<Matrix> boneToUpdate)
        {
            // Each bone's world matrix is its animated transform times its bind pose times its
            // parent's world matrix, or renderer.World for a root whose parent is -1. Parents must
            // come before their children in ParentBones, because a parent's entry is read from the
            // list as already updated in this pass.
            IList<Matrix> bindPose = renderer.BindPose;
            // inverseBindPose holds the boneTransforms argument, not a value taken from the
            // renderer.
            IList<Matrix> inverseBindPose = boneTransforms;
            IList<int> skeletonHierarchy = renderer.ParentBones;

            for (int bone = 0; bone < AvatarRenderer.BoneCount; bone++)
            {
                Matrix parentBone = skeletonHierarchy[bone] != -1 ? boneToUpdate[skeletonHierarchy[bone]] : renderer.World;

                boneToUpdate[bone] = Matrix.Multiply(
                    Matrix.Multiply(
                    inverseBindPose[bone],   // Model to Bone space.
            bindPose[bone]),         // Bone to World Space(relative to paren bone)
                    parentBone);             // perform Hierarchy transformation to convert to world space.
            }
        }
        #endregion


        #region Public HelperMethods

        /// <summary>
        /// This method stops the avatar and knocks its bowler away
        /// when the avatar has been hit.
        /// </summary>
        public void AvatarHit()
        {
            // Stop halts both movement and animation. The target moves 40, 105 and 70 units from
            // its current value, so a second hit shifts it again.
            CurrentMode = AvatarMode.Stop;
            flipAway = true;
            IsHit = true;
            bowlerTarget.X += 40;
            bowlerTarget.Y += 105;
            bowlerTarget.Z += 70;
        }


        #endregion

        #region Public CompareTo
        public int CompareTo(AvatarSpriteCard compareCard)
        {
            // Orders by Position.Y, ascending, so the result is negative when this avatar's Y is
            // smaller than compareCard's.
            return Position.Y.CompareTo(compareCard.Position.Y);
        }
        #endregion

        #region Public HitRect
        /// <summary>
        /// A 29 by 20 box near the sprite's centre. For Position (600, 450) unflipped, it starts at
        /// X 600 + 89 - 19 = 670 and Y 450 + 50 - 35 = 465; a flipped sprite starts at X 681.
        /// </summary>
        public Rectangle HitRect
        {
            get
            {
                if (CurrentFrame != null)
                {
                    int xOffset = -19;
                    if (Effects == SpriteEffects.FlipHorizontally)
                        xOffset = -8;
                    return new Rectangle((int)Position.X + CurrentFrame.Width / 2 + xOffset, (int)Position.Y + CurrentFrame.Height / 2 - 35, 29, 20);
                }
                else return new Rectangle(0, 0, 0, 0);
            }
        }
        #endregion
    }
}
