namespace org.ElvoMex.Core
{
    /// <summary>
    /// A MonoBehaviourTool for components that run their own timed paths.
    /// </summary>
    public class MonoBehaviourPathEx : MonoBehaviourTool
    {
    }
}
