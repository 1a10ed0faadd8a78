/*
 * Animates a fixed number of falling, spinning dollar-bill models as a flipbook. Each entity steps
 * through seven loaded model frames at its own rate while it drops and drifts sideways. The
 * constructor creates the entities, LoadContent must fill the frames before Draw runs, and Update
 * and Draw do nothing unless IsRunning is set. An entity that falls below the end height is
 * swapped for a new random one, so the count never changes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarBanker
{
    public class AnimatedModels
    {
        System.Random random;
        Model[] tapeModels;
        List<ModelEntity> modelEntities = new List<ModelEntity>();

        float MINSCALE = 0.01f;
        float MAXSCALE = 0.05f;

        float MINFPS = 4.0f;
        float MAXFPS = 16.0f;

        float MINGRAVITY = 2.5f;
        float MAXGRAVITY = 5.0f;

        float MOVEMENTSPEED = 0.2f;
        float STARTHEIGHT = 15.5f;
        float ENDHEIGHT = -4.9f;
        public bool IsRunning;

        public AnimatedModels(int numEntities)
        {
            // Holds one slot per animation frame; the frame wrap in Update depends on this array
            // length.
            tapeModels = new Model[7];
            random = new System.Random();

            for (int n = 0; n < numEntities; n++)
                modelEntities.Add(NewModelEntity());
        }

        public void LoadContent(ContentManager content)
        {
            for (int n = 0; n < 7; n++)
                tapeModels[n] = content.Load<Model>(@"Assets\3DModels\particles\dollarbills\dollar_bill_frame_" + (n + 1));
        }

        public void Update(GameTime gametime)
        {
            if (IsRunning)
            {
                float elapsedTime = (float)gametime.ElapsedGameTime.TotalSeconds;
                foreach (ModelEntity entity in modelEntities)
                {
                    entity.ElapsedTime += elapsedTime;
                    // With FPS 8 the interval is 0.125 s, so at about 0.0167 s per update the
                    // frame moves on at the eighth update; resetting to zero drops the leftover
                    // time.
                    if (entity.ElapsedTime > (1 / entity.FPS))
                    {
                        entity.CurrentIndex++;
                        if (entity.CurrentIndex > tapeModels.Length - 1)
                            entity.CurrentIndex = 0;
                        entity.ElapsedTime = 0;
                    }

                    // Spin and X drift are added once per update call, but the fall is scaled by
                    // elapsedTime, so MyGravity is in units per second. For example, MyGravity 4
                    // covers the 20.4 units from 15.5 to -4.9 in about 5.1 s.
                    entity.CurrentRotation += entity.Rotation * MOVEMENTSPEED;
                    entity.CurrentPosition.Y -= (entity.MyGravity * elapsedTime);
                    entity.CurrentPosition.X += entity.XAxisFloatOffset * MOVEMENTSPEED;
                }

                // Uses an index loop because the list changes: n-- revisits the item that shifted
                // into the removed slot. The replacement is appended at STARTHEIGHT, so the same
                // pass does not remove it.
                for (int n = 0; n < modelEntities.Count; n++)
                {
                    if (modelEntities[n].CurrentPosition.Y < ENDHEIGHT)
                    {
                        modelEntities.RemoveAt(n);
                        n--;
                        modelEntities.Add(NewModelEntity());
                    }
                }
            }
        }

        public void Draw(GameTime gametime, Matrix view, Matrix projection)
        {
            if (IsRunning)
            {
                foreach (ModelEntity entity in modelEntities)
                {
                    Model tempMod = null;
                    tempMod = tapeModels[entity.CurrentIndex];

                    Matrix[] modelTransforms = new Matrix[tempMod.Bones.Count];
                    tempMod.CopyAbsoluteBoneTransformsTo(modelTransforms);

                    foreach (ModelMesh mesh in tempMod.Meshes)
                        foreach (BasicEffect be in mesh.Effects)
                        {
                            be.EnableDefaultLighting();
                            // Applies the mesh bone transform, then scale, then yaw from Y, pitch
                            // from X and roll from Z, then moves the bill to its position.
                            be.World = modelTransforms[mesh.ParentBone.Index] *
                                Matrix.CreateScale(entity.Scale) *
                                Matrix.CreateFromYawPitchRoll(entity.CurrentRotation.Y, entity.CurrentRotation.X, entity.CurrentRotation.Z) *
                                Matrix.CreateTranslation(entity.CurrentPosition);
                            be.View = view;
                            be.Projection = projection;
                        }
                    foreach (ModelMesh mesh in tempMod.Meshes)
                        mesh.Draw();
                }
            }
        }

        private ModelEntity NewModelEntity()
        {
            ModelEntity entity = new ModelEntity();
            // Upper bounds are exclusive: scale 1..5 gives 0.01 to 0.05, gravity 250..499 gives
            // 2.5 to 4.99, X runs from -5 to 4 and Z from -15 to 14.
            entity.Scale = (float)(random.Next(1, 6)) / 100;
            entity.MyGravity = (float)random.Next(250, 500) / 100;
            entity.CurrentPosition.Y = STARTHEIGHT;
            entity.CurrentPosition.X = random.Next(-5, 5);
            entity.CurrentPosition.Z = random.Next(-15, 15);
            
            // Draws 40..159 tenths, which gives 4.0 to 15.9 frames per second.
            entity.FPS = (float)random.Next(40, 160) / 10;

            // Drifts up to 0.5 per update to the right or to the left, with equal chance.
            switch (random.Next(2))
            {
                case 0:
                    entity.XAxisFloatOffset = (float)random.NextDouble() / 2;
                    break;

                case 1:
                    entity.XAxisFloatOffset = -(float)random.NextDouble() / 2;
                    break;
            }


            // Either tilts the bill -20 to 19 degrees about X and spins it about Y, or tilts it 45
            // to 134 degrees about Z and spins it about X. Spin rates are 0 to 1 radian per update
            // before MOVEMENTSPEED is applied.
            switch (random.Next(2))
            {
                case 0:
                    entity.CurrentRotation.X += MathHelper.ToRadians((float)random.Next(-20, 20));
                    entity.Rotation.Y = (float)random.NextDouble();
                    break;
                case 1:
                    entity.CurrentRotation.Z += MathHelper.ToRadians((float)random.Next(45, 135));
                    entity.Rotation.X = (float)random.NextDouble();
                    break;
            }

            return entity;
        }
    }

    /// <summary>
    /// Holds one bill's mutable state, which AnimatedModels reads and writes directly.
    /// NewModelEntity overwrites the default scale, gravity, FPS, position and drift, and
    /// CurrentIndex starts at frame 0.
    /// </summary>
    public class ModelEntity
    {
        public Vector3 CurrentPosition = Vector3.Zero;
        public Vector3 CurrentRotation = Vector3.Zero;
        public Vector3 Rotation = Vector3.Zero;
        public float Scale = 1.0f;
        public int CurrentIndex;

        public float ElapsedTime;
        public float FPS = 1.0f;

        public float XAxisFloatOffset;

        public float MyGravity = 9.81f;
    }
}
