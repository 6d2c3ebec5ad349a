namespace org.ElvoMex.Core
{
    public static class Constants
    {
        /// <summary>
        /// The event a model raises when the field changes: "Balance" gives "OnBalanceChanged".
        /// </summary>
        public static string OnChanged(string name)
        {
            return "On" + name + "Changed";
        }
    }
}
