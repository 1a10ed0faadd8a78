/*
 * Moves, animates and draws one avatar, along with its collision spheres, its money fields and an
 * optional bowler hat attached to a bone. On each frame a caller runs one of the movement methods,
 * then Update, then Draw. The movement methods turn stick input into a new Position and facing and
 * write the world matrix to the renderer. Update sets the camera matrices, advances whichever
 * animation CurrentType selects and keeps bone world matrices for the hat. CurrentType and
 * EndOfAnimation are the shared state: movement and Update switch the type, and a finished
 * one-shot animation sends the avatar back to a random idle.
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

using CustomAvatarAnimation;

namespace AvatarBanker {
    public class AvatarDude {
        private Random random = new Random();
        /// <summary>
        /// Each count must equal the number of cases in its Set method's switch, because
        /// random.Next(n) returns 0 to n-1; raising a count past the cases makes the extra values
        /// fall to the default preset.
        /// </summary>
        const int MAXHAPPYANIMATIONS = 4, MAXSADANIMATIONS = 4, MAXWAITINGANIMATIONS = 6;
        const int MAXJUSCHILLINANIMATIONS = 8;
        public Vector3 Position = Vector3.Zero;
        public Vector3 Target = Vector3.Zero;
        public Vector3 Rotation = Vector3.Zero;
        public float BankScale = 0.075f;
        public string GamerTag = "";
        public float Scale = 1.0f;
        public float Speed = 1.0f;
        public float DEBTDUMPPROBABILITY = 0.5f;
        /// <summary>
        /// AI players get a 0.3 radius, while human players use the adjust value times four, giving
        /// 0.4.
        /// </summary>
        private const float PLAYERCOLLISIONAREA = 0.3f;
        private const float PLAYERCOLLISIONAREAGAMERADJUST = 0.1f;
        public bool EndOfAnimation = false;
        public float DEBTDUMPWAIT = 3.0f;
        public int FlagIndex = 0;
        public bool CentralBankIntersect = false,
                        OtherBankIntersect = false,
                        BailOutActivated = false;
        public float TimeInBailOutZone = 0;
        public int BailOutAttempts = 0;
        public float TimeTillNextBailOut = 0;
        public Vector3 DestinationBank = Vector3.Zero;
        public bool IsTickShowing = false;
        public bool IsCrossShowing = false;
        public float DisplayStatusTimer = 0;
        public int DEBTDUMPAT = 300, MINDUMP = 300;
        public float TIMEBETWEENDUMPS = 0.25f;
        /// <summary>
        /// Stays null until the first Update picks an animation, and Draw renders nothing while it
        /// is null.
        /// </summary>
        public IList<Matrix> CurrentBoneTransforms = null;
        /// <summary>
        /// Selects the branch Update takes; values below 4 index IdleAnimations directly, and
        /// values handled by the final else map to CustomAnimations slot value minus 4.
        /// </summary>
        public AnimationType CurrentType = AnimationType.Idle;
        /// <summary>
        /// Rebuilt from Rotation, Position and Scale on every call, so nothing written to it
        /// carries over between frames.
        /// </summary>
        private Matrix world;
        public List<Matrix> BonesWorldSpace;
        public AvatarDescription Description;
        public AvatarRenderer Renderer;
        public Model BankModel;
        public Vector3 BankPosition = Vector3.Zero;
        public Vector2 _2DHeading = Vector2.Zero;
        public int Cash;
        public int Debt;
        public int JunkBonds;
        private bool isAI;
        public bool IsAI { get { return isAI; } }
        /// <summary>
        /// Human and AI players get different radii; see the constants above.
        /// </summary>
        public BoundingSphere PlayerSphere {
            get {
                if(!isAI)
                    return new BoundingSphere(Position, PLAYERCOLLISIONAREAGAMERADJUST * 4);
                else
                    return new BoundingSphere(Position, PLAYERCOLLISIONAREA);
            }
        }

        /// <summary>
        /// Reads the radius of the first mesh of BankModel, which must be assigned first; a mesh
        /// radius of 10 with BankScale 0.075 gives 0.75.
        /// </summary>
        public BoundingSphere BankSphere {
            get { return new BoundingSphere(BankPosition, BankModel.Meshes[0].BoundingSphere.Radius * BankScale); }
        }

        public float DebtDumpElapsed = 0;
        public AIActions CurrentAction = AIActions.Idle;
        public int amountToDump = 0;
        public float timeSinceLastDump = 0;
        public Texture2D GamerPic, ScoreCard;

        public BowlerObject BowlerHat;
        public bool UseBowler = false;
        private Model bowlerModel = null;

        /// <summary>
        /// Allocated with identity matrices on the first Update that has UseBowler set, then filled
        /// with bone world matrices on later frames.
        /// </summary>
        private List<Matrix> bonesWorldSpace = null;

        /// <summary>
        /// Slots are read when CurrentType is below 4 and must be filled before Update runs with
        /// such a type; PlayRandomIdle only ever picks slots 0 to 2.
        /// </summary>
        public AvatarAnimation[] IdleAnimations = new AvatarAnimation[4];
        AvatarAnimation[] CelebrateAnimations = new AvatarAnimation[3];
        AvatarAnimation[] CommiserateAnimations = new AvatarAnimation[3];
        AvatarAnimation laughAnimation = new AvatarAnimation(AvatarAnimationPreset.MaleLaugh);
        AvatarAnimation waveAnimation = new AvatarAnimation(AvatarAnimationPreset.Wave);
        AvatarAnimation clapAnimation = new AvatarAnimation(AvatarAnimationPreset.Clap);
        /// <summary>
        /// Slot 0 serves Walk and Faint and slot 1 serves Run; the final else in Update also
        /// indexes here, so any type reaching it must map to 0 or 1.
        /// </summary>
        public CustomAvatarAnimationPlayer[] CustomAnimations = new CustomAvatarAnimationPlayer[2];
        AvatarExpression customExpression = new AvatarExpression();
        /// <summary>
        /// Leaves isAI false, so the avatar moves as a human-controlled player.
        /// </summary>
        public AvatarDude(string gamertag, Vector3 position, AvatarDescription description) {
            GamerTag = gamertag;
            Position = position;
            Description = description;
            Renderer = new AvatarRenderer(Description);
            BowlerHat = new BowlerObject();
            SetupEndAnimations();
        }

        /// <summary>
        /// Only this constructor can mark the avatar as AI, which changes the stick threshold,
        /// stops stick input from moving Position and shrinks PlayerSphere.
        /// </summary>
        public AvatarDude(string gamertag, Vector3 position, AvatarDescription description,bool isAI) {
            GamerTag = gamertag;
            Position = position;
            Description = description;
            Renderer = new AvatarRenderer(description);
            this.isAI = isAI;
            BowlerHat = new BowlerObject();
            SetupEndAnimations();
        }
        /// <summary>
        /// Builds a random avatar appearance instead of taking one, and leaves isAI false.
        /// </summary>
        public AvatarDude(string gamertag, Vector3 position) {
            GamerTag = gamertag;
            Position = position;
            Description = AvatarDescription.CreateRandom();
            Renderer = new AvatarRenderer(Description);
            BowlerHat = new BowlerObject();
            SetupEndAnimations();
        }

        /// <summary>
        /// Turns and animates the avatar from stick input; human players also move Position here,
        /// while AI Position is not changed by this method.
        /// </summary>
        public void UpdateAvatarMovement(GameTime gameTime, Vector2 leftThumbStick) {
            // Starting from the renderer's last facing keeps the avatar turned the same way when
            // the stick is idle.
            Vector3 currentForward = Renderer.World.Forward;

            // XNA multiplies row vectors left to right, so the scale applies after the translation
            // and scales it too: Position (2,0,0) with Scale 2 lands at (4,0,0).
            world = Matrix.CreateRotationY(Rotation.Y) *
                Matrix.CreateRotationX(Rotation.X) *
                Matrix.CreateRotationZ(Rotation.Z) *
                Matrix.CreateTranslation(Position) *
                    Matrix.CreateScale(Scale);
            Vector3 newPos = Vector3.Zero;
            // Humans need over half deflection to register, while AI steering values only need to
            // exceed 0.002, so small AI inputs still turn the avatar.
            if ((leftThumbStick.Length() > 0.5 && !isAI) || (leftThumbStick.Length() > 0.002 && isAI)) {
                // After normalizing, a stick at (0.4,0.4), length about 0.57, becomes about
                // (0.707,0.707), so both axes pass the 0.5 tests further down and move Position.
                leftThumbStick.Normalize();
                currentForward.X = leftThumbStick.X;
                currentForward.Y = 0;
                // Stick up maps to negative Z; a rotation of zero radians on the next line leaves
                // the vector unchanged.
                currentForward.Z = -leftThumbStick.Y;
                currentForward = Vector3.Transform(currentForward, Matrix.CreateRotationY(0));
                currentForward.Normalize();
                // 0.0009 per millisecond is 0.9 units a second; a 16.67 ms frame gives an offset
                // of about 0.015.
                newPos = currentForward * ((float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.0009f);
                CurrentType = AnimationType.Run;
            }
            else if (CurrentType == AnimationType.Run) {
                PlayRandomIdle();
            }


            // Setting Forward and then deriving Right and Up from it keeps the three axes
            // perpendicular; each cross product is normalized because the inputs need not be.
            world.Forward = currentForward;

            world.Right = Vector3.Cross(world.Forward, Vector3.Up);
            world.Right = Vector3.Normalize(world.Right);

            world.Up = Vector3.Cross(world.Right, world.Forward);
            world.Up = Vector3.Normalize(world.Up);

            // Since world is rebuilt from Position on every call, this offset only lasts for the
            // current frame; lasting movement comes from the Position changes below.
            world.Translation += newPos;

            // Each axis moves only beyond half deflection: a normalized stick (0.6,0.8) adds 0.075
            // to X and subtracts 0.1 from Z.
            float speed = 0.125f;
            if (leftThumbStick.X > 0.5 || leftThumbStick.X < -0.5) {
                if (!isAI)
                    Position.X += leftThumbStick.X * speed;
            }
            if (leftThumbStick.Y > 0.5 || leftThumbStick.Y < -0.5) {
                if (!isAI)
                    Position.Z -= leftThumbStick.Y * speed;
            }
            if (Renderer != null) {
                Renderer.World = world;
            }
        }

        /// <summary>
        /// Moves a human player's Position with the stick direction reversed; the world matrix is
        /// recomputed but not passed to the renderer, so facing and animation stay as they were.
        /// </summary>
        public void UpdateAvatarMovement(GameTime gameTime, Vector2 leftThumbStick, bool negate) {
            Vector3 currentForward = Renderer.World.Forward;

            world = Matrix.CreateRotationY(Rotation.Y) *
                Matrix.CreateRotationX(Rotation.X) *
                Matrix.CreateRotationZ(Rotation.Z) *
                Matrix.CreateTranslation(Position) *
                    Matrix.CreateScale(Scale);
            Vector3 newPos = Vector3.Zero;
            if (leftThumbStick.Length() > 0.5) {
                leftThumbStick.Normalize();
                // The reversal only happens above half deflection, and weaker input then fails the
                // axis tests below, so it moves nothing.
                leftThumbStick = leftThumbStick * -1.0f;
            }

            float speed = 0.125f;
            if (leftThumbStick.X > 0.5 || leftThumbStick.X < -0.5) {
                if (!isAI)
                    Position.X += leftThumbStick.X * speed;
            }
            if (leftThumbStick.Y > 0.5 || leftThumbStick.Y < -0.5) {
                if (!isAI)
                    Position.Z -= leftThumbStick.Y * speed;
            }
        }
        /// <summary>
        /// Turns the avatar toward the stick and offsets it for this frame only, without changing
        /// Position or CurrentType, so it can face a direction while standing still.
        /// </summary>
        public void UpdateAvatarMovementFace(GameTime gameTime, Vector2 leftThumbStick) {
            Vector3 currentForward = Renderer.World.Forward;

            world = Matrix.CreateRotationY(Rotation.Y) *
                Matrix.CreateRotationX(Rotation.X) *
                Matrix.CreateRotationZ(Rotation.Z) *
                Matrix.CreateTranslation(Position) *
                    Matrix.CreateScale(Scale);
            Vector3 newPos = Vector3.Zero;
            if ((leftThumbStick.Length() > 0.5 && !isAI) || (leftThumbStick.Length() > 0.002 && isAI)) {
                leftThumbStick.Normalize();
                currentForward.X = leftThumbStick.X;
                currentForward.Y = 0;
                currentForward.Z = -leftThumbStick.Y;
                currentForward = Vector3.Transform(currentForward, Matrix.CreateRotationY(0));
                currentForward.Normalize();
                newPos = currentForward * ((float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.0009f);
            }

            world.Forward = currentForward;

            world.Right = Vector3.Cross(world.Forward, Vector3.Up);
            world.Right = Vector3.Normalize(world.Right);

            world.Up = Vector3.Cross(world.Right, world.Forward);
            world.Up = Vector3.Normalize(world.Up);

            world.Translation += newPos;

            if (Renderer != null) {
                Renderer.World = world;
            }
        }
        /// <summary>
        /// Needs the custom animation slots, and any idle slot that CurrentType selects, filled
        /// first; it also needs the renderer's World set by a movement method, because the hat
        /// bones are built from it.
        /// </summary>
        public void Update(GameTime gameTime, Camera3D camera, float aspectRatio,bool useAnimationBlending) {
           
            Renderer.View = Matrix.CreateLookAt(camera.Position,
                                         camera.Target,
                                         camera.Up);

            // 45 degree field of view with near and far planes at 1 and 10000 units.
            Renderer.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45),
                                                             aspectRatio, 1, 10000);
            world = Matrix.CreateRotationY(Rotation.Y) *
                Matrix.CreateRotationX(Rotation.X) *
                Matrix.CreateRotationZ(Rotation.Z) *
                Matrix.CreateTranslation(Position) *
                Matrix.CreateScale(Scale);
            // Idle animations play once without looping; reaching their length raises
            // EndOfAnimation, which triggers PlayRandomIdle at the end of this method.
            if ((int)CurrentType < 4) {
                IdleAnimations[(int)CurrentType].Update(gameTime.ElapsedGameTime, false);
                CurrentBoneTransforms = IdleAnimations[(int)CurrentType].BoneTransforms;
                if (IdleAnimations[(int)CurrentType].CurrentPosition == IdleAnimations[(int)CurrentType].Length) {
                    EndOfAnimation = true;
                }
            }
            else if (CurrentType == AnimationType.Walk) {
                TimeSpan timeToUpdateWith = gameTime.ElapsedGameTime;
                // Ticks are tripled so the walk plays at three times normal speed, looping.
                timeToUpdateWith = TimeSpan.FromTicks(timeToUpdateWith.Ticks * 3);
                CustomAnimations[0].Update(timeToUpdateWith, true);
                CurrentBoneTransforms = CustomAnimations[0].BoneTransforms;
            }
            else if (CurrentType == AnimationType.Run) {
                TimeSpan timeToUpdateWith = gameTime.ElapsedGameTime;
                timeToUpdateWith = TimeSpan.FromTicks(timeToUpdateWith.Ticks * 1);
                CustomAnimations[1].Update(timeToUpdateWith, true);
                CurrentBoneTransforms = CustomAnimations[1].BoneTransforms;
            }
            else if (CurrentType == AnimationType.Faint) {
                TimeSpan timeToUpdateWith = gameTime.ElapsedGameTime;
                timeToUpdateWith = TimeSpan.FromTicks(timeToUpdateWith.Ticks * 1);
                // Faint reuses slot 0 without looping, then rewinds it and switches to Run when
                // finished, so a later Walk starts from the beginning.
                CustomAnimations[0].Update(timeToUpdateWith, false);
                CurrentBoneTransforms = CustomAnimations[0].BoneTransforms;
                if (CustomAnimations[0].CurrentPosition == CustomAnimations[0].Length) {
                    CustomAnimations[0].CurrentPosition = TimeSpan.FromTicks(0);
                    CurrentType = AnimationType.Run;
                }
            }
            else if (CurrentType == AnimationType.Laugh) {
                TimeSpan timeToUpdateWith = gameTime.ElapsedGameTime;
                timeToUpdateWith = TimeSpan.FromTicks(timeToUpdateWith.Ticks * 1);
                laughAnimation.Update(timeToUpdateWith, false);
                CurrentBoneTransforms = laughAnimation.BoneTransforms;
                // Laugh is played once, then rewound and followed by Run.
                if (laughAnimation.CurrentPosition == laughAnimation.Length) {
                    laughAnimation.CurrentPosition = TimeSpan.FromTicks(0);
                    CurrentType = AnimationType.Run;
                }
            }
            else if (CurrentType == AnimationType.Laugh1) {
                TimeSpan timeToUpdateWith = gameTime.ElapsedGameTime;
                timeToUpdateWith = TimeSpan.FromTicks(timeToUpdateWith.Ticks * 1);
                laughAnimation.Update(timeToUpdateWith, false);
                CurrentBoneTransforms = laughAnimation.BoneTransforms;
                // Laugh1, Wave and Clap rewind on reaching the end and keep the same type, so they
                // repeat until another type is set.
                if (laughAnimation.CurrentPosition == laughAnimation.Length) {
                    laughAnimation.CurrentPosition = TimeSpan.FromTicks(0);
                }
            }
            else if (CurrentType == AnimationType.Wave) {
                TimeSpan timeToUpdateWith = gameTime.ElapsedGameTime;
                timeToUpdateWith = TimeSpan.FromTicks(timeToUpdateWith.Ticks * 1);
                waveAnimation.Update(timeToUpdateWith, false);
                CurrentBoneTransforms = waveAnimation.BoneTransforms;
                if (waveAnimation.CurrentPosition == waveAnimation.Length) {
                    waveAnimation.CurrentPosition = TimeSpan.FromTicks(0);
                }
            }
            else if (CurrentType == AnimationType.Clap) {
                TimeSpan timeToUpdateWith = gameTime.ElapsedGameTime;
                timeToUpdateWith = TimeSpan.FromTicks(timeToUpdateWith.Ticks * 1);
                clapAnimation.Update(timeToUpdateWith, false);
                CurrentBoneTransforms = clapAnimation.BoneTransforms;
                if (clapAnimation.CurrentPosition == clapAnimation.Length) {
                    clapAnimation.CurrentPosition = TimeSpan.FromTicks(0);
                }
            }
            else if (CurrentType == AnimationType.Celebrate1) {
                // The celebrate and commiserate animations loop and clear EndOfAnimation, so they
                // never fall back to an idle by themselves.
                CelebrateAnimations[0].Update(gameTime.ElapsedGameTime, true);
                CurrentBoneTransforms = CelebrateAnimations[0].BoneTransforms;
                EndOfAnimation = false;
            }
            else if (CurrentType == AnimationType.Celebrate2) {
                CelebrateAnimations[1].Update(gameTime.ElapsedGameTime, true);
                CurrentBoneTransforms = CelebrateAnimations[1].BoneTransforms;
                EndOfAnimation = false;
            }
            else if (CurrentType == AnimationType.Celebrate3) {
                CelebrateAnimations[2].Update(gameTime.ElapsedGameTime, true);
                CurrentBoneTransforms = CelebrateAnimations[2].BoneTransforms;
                EndOfAnimation = false;
            }
            else if (CurrentType == AnimationType.Commiserate1) {
                CommiserateAnimations[0].Update(gameTime.ElapsedGameTime, true);
                CurrentBoneTransforms = CommiserateAnimations[0].BoneTransforms;
                EndOfAnimation = false;
            }
            else if (CurrentType == AnimationType.Commiserate2) {
                CommiserateAnimations[1].Update(gameTime.ElapsedGameTime, true);
                CurrentBoneTransforms = CommiserateAnimations[1].BoneTransforms;
                EndOfAnimation = false;
            }
            else if (CurrentType == AnimationType.Commiserate3) {
                CommiserateAnimations[2].Update(gameTime.ElapsedGameTime, true);
                CurrentBoneTransforms = CommiserateAnimations[2].BoneTransforms;
                EndOfAnimation = false;
            }
            else {
                // Inverse of PlayOtherAnimation: a type value of 5 plays CustomAnimations slot 1
                // once and raises EndOfAnimation at its end.
                int animationIndex = (int)CurrentType - 4;
                CustomAnimations[animationIndex].Update(gameTime.ElapsedGameTime, false);
                CurrentBoneTransforms = CustomAnimations[animationIndex].BoneTransforms;
                if (CustomAnimations[animationIndex].CurrentPosition == CustomAnimations[animationIndex].Length) {
                    EndOfAnimation = true;
                }
            }
            if (UseBowler) {
                #region calculate bowler
                // The first frame with the hat only allocates identity matrices, so until the next
                // Update the hat is placed by an identity bone matrix.
                if (bonesWorldSpace == null) {
                    // Allocate a transform per bone
                    bonesWorldSpace = new List<Matrix>(AvatarRenderer.BoneCount);

                    for (int i = 0; i < AvatarRenderer.BoneCount; i++) {
                        bonesWorldSpace.Add(Matrix.Identity);
                    }
                }
                else {
                    // Bone data is only read after the renderer reports it has loaded.
                    if (Renderer.IsLoaded) {
                        BonesToWorldSpace(Renderer, CurrentBoneTransforms, bonesWorldSpace);
                    }
                }



                #endregion
            }

            // Runs after bowler bones are computed from this frame's transforms, so the idle
            // switch only affects the next frame.
            if (EndOfAnimation) {
                PlayRandomIdle();
            }
        }
        /// <summary>
        /// Update must run first: with UseBowler set, the hat reads bonesWorldSpace, which only
        /// Update allocates.
        /// </summary>
        public void Draw(GameTime gameTime,bool useAnimationBlending) {
            
            if (CurrentBoneTransforms != null) {
                Renderer.Draw(CurrentBoneTransforms, customExpression);
                #region bowler
                if (UseBowler) {

                    Matrix[] bonearray = new Matrix[BowlerHat.Model.Bones.Count];
                    BowlerHat.Model.CopyAbsoluteBoneTransformsTo(bonearray);

                    // Translation comes first, so scaling also shrinks the offset: BowlerObject's
                    // Y of 24 times 0.015 is 0.36 units in the bone's space, and the Y rotation
                    // does not move a point on the Y axis.
                    Matrix bowlerMatrix = Matrix.CreateTranslation(BowlerHat.Position) * Matrix.CreateRotationY(MathHelper.ToRadians(90)) * Matrix.CreateScale(BowlerHat.Scale);

                    foreach (ModelMesh mesh in BowlerHat.Model.Meshes) {
                        foreach (BasicEffect effect in mesh.Effects) {
                            effect.EnableDefaultLighting();
                            // Multiplying by bone 19's world matrix moves the hat with that bone.
                            effect.World = bowlerMatrix * bonesWorldSpace[19];
                            // Uses the renderer's camera matrices so the hat lines up with the
                            // avatar.
                            effect.View = Renderer.View;
                            effect.Projection = Renderer.Projection;
                        }
                        mesh.Draw();
                    }
                }
                #endregion
            }
        }
        /// <summary>
        /// random.Next(3) yields 0, 1 or 2, so only the first three idle slots are picked; the
        /// chosen one is rewound so it plays from its start.
        /// </summary>
        public void PlayRandomIdle() {

            CurrentType = (AnimationType)random.Next(3);
            IdleAnimations[(int)CurrentType].CurrentPosition = TimeSpan.Zero;
            EndOfAnimation = false;
        }

        /// <summary>
        /// Rewinds the chosen custom animation and encodes its slot as type value slot plus 4,
        /// which Update's final else decodes.
        /// </summary>
        private void PlayOtherAnimation(int animationIndex) {

            if (animationIndex < 0 || animationIndex >= CustomAnimations.Length) {
                throw new ArgumentOutOfRangeException("animationIndex");
            }

            CustomAnimations[animationIndex].CurrentPosition = TimeSpan.Zero;
            CurrentType = (AnimationType)(animationIndex + 4);
        }

        /// <summary>
        /// Each call builds a new animation object; the default case can only run if
        /// MAXWAITINGANIMATIONS exceeds the number of listed cases.
        /// </summary>
        public AvatarAnimation SetWaitingAnimation() {
            AvatarAnimation toReturn;
            switch (random.Next(MAXWAITINGANIMATIONS)) {
                case 0:
                    toReturn = new AvatarAnimation(AvatarAnimationPreset.FemaleIdleCheckNails);
                    break;

                case 1:
                    toReturn = new AvatarAnimation(AvatarAnimationPreset.MaleIdleCheckHand);
                    break;

                case 2:
                    toReturn = new AvatarAnimation(AvatarAnimationPreset.MaleIdleLookAround);
                    break;

                case 3:
                    toReturn = new AvatarAnimation(AvatarAnimationPreset.FemaleIdleLookAround);
                    break;

                case 4:
                    toReturn = new AvatarAnimation(AvatarAnimationPreset.FemaleIdleShiftWeight);
                    break;

                case 5:
                    toReturn = new AvatarAnimation(AvatarAnimationPreset.MaleIdleShiftWeight);
                    break;

                default:
                    toReturn = new AvatarAnimation(AvatarAnimationPreset.FemaleIdleCheckNails);
                    break;
            }
            return toReturn;
        }

        /// <summary>
        /// Same pattern with eight standing presets chosen evenly at random.
        /// </summary>
        public AvatarAnimation SetJusChillinAnimation() {
            AvatarAnimation toReturn;
            switch (random.Next(MAXJUSCHILLINANIMATIONS)) {
                case 0:
                    toReturn = new AvatarAnimation(AvatarAnimationPreset.Stand0);
                    break;

                case 1:
                    toReturn = new AvatarAnimation(AvatarAnimationPreset.Stand1);
                    break;

                case 2:
                    toReturn = new AvatarAnimation(AvatarAnimationPreset.Stand2);
                    break;

                case 3:
                    toReturn = new AvatarAnimation(AvatarAnimationPreset.Stand3);
                    break;

                case 4:
                    toReturn = new AvatarAnimation(AvatarAnimationPreset.Stand4);
                    break;

                case 5:
                    toReturn = new AvatarAnimation(AvatarAnimationPreset.Stand5);
                    break;

                case 6:
                    toReturn = new AvatarAnimation(AvatarAnimationPreset.Stand6);
                    break;

                case 7:
                    toReturn = new AvatarAnimation(AvatarAnimationPreset.Stand7);
                    break;

                default:
                    toReturn = new AvatarAnimation(AvatarAnimationPreset.Stand0);
                    break;
            }
            return toReturn;
        }

        /// <summary>
        /// Same pattern, choosing among four happy presets.
        /// </summary>
        public AvatarAnimation SetHappyAnimation() {
            AvatarAnimation toReturn;
            switch (random.Next(MAXHAPPYANIMATIONS)) {
                case 0:
                    toReturn = new AvatarAnimation(AvatarAnimationPreset.Celebrate);
                    break;

                case 1:
                    toReturn = new AvatarAnimation(AvatarAnimationPreset.Clap);
                    break;

                case 2:
                    toReturn = new AvatarAnimation(AvatarAnimationPreset.MaleLaugh);
                    break;

                case 3:
                    toReturn = new AvatarAnimation(AvatarAnimationPreset.FemaleLaugh);
                    break;

                default:
                    toReturn = new AvatarAnimation(AvatarAnimationPreset.Celebrate);
                    break;
            }
            return toReturn;
        }

        /// <summary>
        /// Same pattern, choosing among four angry or crying presets.
        /// </summary>
        public AvatarAnimation SetSadAnimation() {
            AvatarAnimation toReturn;
            switch (random.Next(MAXSADANIMATIONS)) {
                case 0:
                    toReturn = new AvatarAnimation(AvatarAnimationPreset.MaleAngry);
                    break;

                case 1:
                    toReturn = new AvatarAnimation(AvatarAnimationPreset.FemaleAngry);
                    break;

                case 2:
                    toReturn = new AvatarAnimation(AvatarAnimationPreset.MaleCry);
                    break;

                case 3:
                    toReturn = new AvatarAnimation(AvatarAnimationPreset.FemaleCry);
                    break;

                default:
                    toReturn = new AvatarAnimation(AvatarAnimationPreset.MaleAngry);
                    break;
            }
            return toReturn;
        }

        /// <summary>
        /// Fills the fixed slots that Update reads for Celebrate1 to 3 and Commiserate1 to 3; every
        /// constructor calls it, so those types are always playable.
        /// </summary>
        private void SetupEndAnimations() {
            CelebrateAnimations[0] = new AvatarAnimation(AvatarAnimationPreset.Celebrate);
            CelebrateAnimations[1] = new AvatarAnimation(AvatarAnimationPreset.Clap);
            CelebrateAnimations[2] = new AvatarAnimation(AvatarAnimationPreset.MaleLaugh);

            CommiserateAnimations[0] = new AvatarAnimation(AvatarAnimationPreset.MaleAngry);
            CommiserateAnimations[1] = new AvatarAnimation(AvatarAnimationPreset.MaleCry);
            CommiserateAnimations[2] = new AvatarAnimation(AvatarAnimationPreset.MaleConfused);
        }
        /// <summary>
        /// Writes into boneToUpdate in place, and that list must already hold BoneCount entries.
        /// </summary>
        private static void BonesToWorldSpace(AvatarRenderer renderer,
    IList<Matrix> bonesLocalSpace,
    List<Matrix> boneToUpdate) {
            // Get the bind pose and current transform data
            IList<Matrix> bindPose = renderer.BindPose;
            IList<int> parentBones = renderer.ParentBones;

            // For each bone, multiply its matrix by the parent matrix
            // The parent hierarchy must be properly organized or this will not work
            // We pass the world matrix as the parent to the root bone
            for (int i = 0; i < AvatarRenderer.BoneCount; i++) {
                // A parent's matrix is read from this same pass, so each parent must come before
                // its children in the bone order; the root bone, marked -1, takes the renderer's
                // World.
                Matrix parentMatrix = parentBones[i] != -1 ?
                                            boneToUpdate[parentBones[i]]
                                            : renderer.World;
                // Local pose times bind pose gives the bone relative to its parent, and
                // multiplying by the parent matrix carries it into world space.
                boneToUpdate[i] = Matrix.Multiply(
                    Matrix.Multiply(bonesLocalSpace[i], bindPose[i]),
                    parentMatrix);
            }

        }
    }
    /// <summary>
    /// Model must be assigned before Draw runs with UseBowler set.
    /// </summary>
    public class BowlerObject {
        public Model Model;
        public Vector3 Position = Vector3.Zero;
        public float Scale = 0.015f;
        public BowlerObject() {
            // Dividing by Scale makes the height come out at 0.36 once the draw matrix applies the
            // scale; with the default 0.015 the stored Y is 24.
            Position = new Vector3(0, 0.36f / Scale, 0);
        }



    }
}
