namespace AvatarOrbitroid
{
    /// <summary>
    /// How the Camera places itself.
    /// </summary>
    public enum CameraType
    {
        /// <summary>
        /// Behind the target object: at TargetObject.Position + RotationMatrix.Backward *
        /// OrbitDistance, looking at the target, with RotationMatrix.Up as up. Without a target
        /// the camera stays at the current preset's position, looking at the origin.
        /// </summary>
        Orbit,
    }
}
