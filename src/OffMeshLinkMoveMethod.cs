/// <summary>
/// How LocomotionPlayer carries an agent across an off-mesh link: walking at its speed, a
/// parabolic jump, or a jump shaped by its height curve.
/// </summary>
public enum OffMeshLinkMoveMethod
{
    NormalSpeed,
    Parabola,
    Curve
}
