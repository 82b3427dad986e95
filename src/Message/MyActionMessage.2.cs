/*
 * Pairs an action string with an untyped payload object, both freely settable.
 */
namespace HOPE5000.Message
{
    public class MyActionMessage
    {
        public  string sAction  { get; set; }

        public  object  sMessage { get; set; }
    }
        
}
