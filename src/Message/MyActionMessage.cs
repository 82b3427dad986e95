/*
 * Pairs an action string with a payload of any type.
 */
namespace HOPE5000.Message
{
    public class MyActionMessage
    {
        public string sAction { set; get; }
        /// <summary>
        /// Typed object, so readers must cast it.
        /// </summary>
        public object sMessage { set; get; }
    }
}
