namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>
    /// Return codes of the native calls; negative values are failures.
    /// </summary>
    internal enum ReturnCodeRobAPI
    {
    }
}
