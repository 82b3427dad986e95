/*
 * Holds one backed-up writer parameter set: its parameter type, the parameter structure kept as an
 * untyped object, and a programming flag passed in with them.
 */
using HOPE5000.Core;
namespace HOPE5000.Model
{
    public class WriterParamBackupModel
    {
        public ManagerType.emParamType ParamType;
        public bool Open3vProgrammingFlag;
        public object ParamStructObj;
        public WriterParamBackupModel(ManagerType.emParamType paramType, object paramStructObj, bool open3vProgrammingFlag)
        {
            this.ParamType = paramType;
            this.ParamStructObj = paramStructObj;
            Open3vProgrammingFlag = open3vProgrammingFlag;
        }
    }
}
