/*
 * Defines an empty model class with only a parameterless constructor.
 */
namespace HOPE5000.Model
{
    public class SmartOperationModel
    {
        public SmartOperationModel()
        {

        }
    }
}
