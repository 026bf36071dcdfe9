namespace AvatarOrbitroid
{
    /// <summary>
    /// The models of the main character, in the order of Chacacter.ModelTypeIndex: the normal
    /// Jetboy and the huge Jetboy of the combo transformation.
    /// </summary>
    public enum eModelType
    {
        Jetboy,
        JetboyHuge,
    }
}
