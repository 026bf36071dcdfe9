#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace AvatarOrbitroid
{
    /// <summary>
    /// The game's camera: presets added by name (the last one added is in use), and an orbit mode
    /// that follows a target model from behind (see CameraType).
    /// </summary>
    public class Camera : IDisposable
    {
        #region Types
        struct Preset
        {
            public string Name;
            public Vector3 Position;
            public Vector3 Up;
            public float FieldOfView;
            public float NearPlane;
            public float FarPlane;
        }
        #endregion

        #region Fields
        /// <summary>Time constant of the motion blend: about 63% of the way is made in this many ms.</summary>
        const float motionBlendMilliseconds = 120f;

        public CameraType Type = CameraType.Orbit;
        public Vector3 Position;
        /// <summary>The model the orbit camera follows and looks at.</summary>
        public BaseModel TargetObject;
        /// <summary>Orientation of the orbit: Backward points from the target to the camera, Up is the camera's up.</summary>
        public Matrix RotationMatrix = Matrix.Identity;
        /// <summary>Distance of the orbit camera from its target. Add sets it to the preset position's distance from the origin.</summary>
        public float OrbitDistance;
        /// <summary>Vertical field of view in radians.</summary>
        public float FieldOfView = MathHelper.PiOver4;
        /// <summary>When set, the camera eases toward its place instead of jumping to it.</summary>
        public bool MotionBlend;

        Viewport viewport;
        List<Preset> presets = new List<Preset>();
        Vector3 up = Vector3.Up;
        Vector3 lookAt;
        float nearPlane = 1f;
        float farPlane = 100000f;
        Matrix view;
        #endregion

        #region Construction
        public Camera(Viewport viewport)
        {
            this.viewport = viewport;
            view = Matrix.CreateLookAt(Vector3.Backward, Vector3.Zero, Vector3.Up);
        }

        /// <summary>
        /// Adds a preset and puts it in use: position, up vector, field of view (radians) and the
        /// near and far planes.
        /// </summary>
        public void Add(string name, Vector3 position, Vector3 up, float field_of_view, float near_plane, float far_plane)
        {
            Preset preset;
            preset.Name = name;
            preset.Position = position;
            preset.Up = up;
            preset.FieldOfView = field_of_view;
            preset.NearPlane = near_plane;
            preset.FarPlane = far_plane;
            presets.Add(preset);

            Position = position;
            this.up = up;
            FieldOfView = field_of_view;
            nearPlane = near_plane;
            farPlane = far_plane;
            OrbitDistance = position.Length();
            lookAt = Vector3.Zero;
            view = Matrix.CreateLookAt(Position, lookAt, this.up);
        }
        #endregion

        #region Update
        /// <summary>
        /// Places the camera for this frame and builds its view matrix.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            Vector3 target;
            Vector3 place;

            if (Type == CameraType.Orbit && TargetObject != null)
            {
                target = TargetObject.Position;
                place = target + RotationMatrix.Backward * OrbitDistance;
                up = RotationMatrix.Up;
            }
            else
            {
                target = Vector3.Zero;
                place = presets.Count > 0 ? presets[presets.Count - 1].Position : Position;
                if (presets.Count > 0)
                    up = presets[presets.Count - 1].Up;
            }

            if (MotionBlend)
            {
                float ms = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                float amount = 1f - (float)Math.Exp(-ms / motionBlendMilliseconds);
                Position = Vector3.Lerp(Position, place, amount);
            }
            else
                Position = place;

            lookAt = target;
            if ((lookAt - Position).LengthSquared() > 0f && up.LengthSquared() > 0f)
                view = Matrix.CreateLookAt(Position, lookAt, up);
        }
        #endregion

        #region Matrices
        public Matrix GetView()
        {
            return view;
        }

        /// <summary>
        /// Perspective projection with the field of view, the viewport's aspect ratio and the
        /// preset's near and far planes.
        /// </summary>
        public Matrix GetProjection()
        {
            return Matrix.CreatePerspectiveFieldOfView(MathHelper.Clamp(FieldOfView, 0.01f, MathHelper.Pi - 0.01f),
                                                       viewport.AspectRatio, nearPlane, farPlane);
        }
        #endregion

        #region Dispose
        public void Dispose()
        {
            presets.Clear();
            TargetObject = null;
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
