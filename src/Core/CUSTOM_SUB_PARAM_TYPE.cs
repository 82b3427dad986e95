namespace HOPE5000.Core
{
    /// <summary>
    /// Values of MCU_INFO_32BIT.OPTIONAL_ITEMS_32BIT.SubParamType: what the block at Param holds.
    /// 0 (no block) and 1 (read-PUF block) are given by the field's comment; the BDA read leaves a
    /// CustomizedParamType.CUSTOMS_PARAM_32BIT there.
    /// </summary>
    public enum CUSTOM_SUB_PARAM_TYPE
    {
        emUPDI_WRITE_BDA = 2
    }
}
