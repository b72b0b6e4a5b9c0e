/*
 * Lists outcomes of reading one instrument record, including parse failure.
 */
namespace LISST_ABS
{
    public enum AOBSError
    {
        NO_ERROR,
        LOW_VOLTAGE,
        OBSTRUCTED_SAMPLE,
        DATA_PARSING_ERROR
    }
}
