/*
 * Extends the reading record with an array for a full data record.
 */
using LISST_ABS.ABSNormalMode;

namespace LISST_ABS.ABSProfilingMode
{
    public class ABSProfileDataRecord : ABSDataRecord
    {
        public double[] FullDataRecord;
    }
}
