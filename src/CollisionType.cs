namespace AvatarOrbitroid
{
    /// <summary>
    /// How a BaseModel takes part in the collision tests of Collisions.
    /// </summary>
    public enum CollisionType
    {
        /// <summary>The model never collides (lights, jets, glows).</summary>
        None,
        /// <summary>The model collides through its bounding spheres, whole and per mesh.</summary>
        BoundingSphere,
    }
}
