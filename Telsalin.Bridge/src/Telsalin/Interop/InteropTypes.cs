/*
 * Fixes the integer codes of two enumerations used across the interop boundary, so each member
 * must keep its value as written. INVALID is -1 in both, and apart from the two aliases the codes
 * count up without gaps.
 */
namespace Telsalin.Interop
{
    public enum ELTYPES : int
    {
        INVALID = -1,
        APLNCHAR = 0,
        APLBOOL = 1,
        APLSINT = 2,
        APLINTG = 3,
        APLLONG = 4,
        APLDOUB = 5,
        APLPNTR = 6,
        APLWCHAR8 = 7,
        APLWCHAR16 = 8,
        APLWCHAR32 = 9,
        APLCMPX = 10,
        APLRATS = 11,
        APLDECF_DPD = 12,
        APLQUAD = 13,
        APLDECF_BID = 14
    }

    public enum POCKTYPES : int
    {
        INVALID = -1,
        internalTYPEROOT = 0,
        /// <summary>
        /// Shares 0 with internalTYPEROOT, so turning 0 back into a name can give either one.
        /// </summary>
        internalTYPEENVELOPE = 0,
        internalTYPESYMBOL = 1,
        internalTYPELOCAL = 2,
        internalTYPEDEFUNCT = 3,
        internalTYPEINDXASS = 4,
        internalTYPESTACK = 5,
        internalTYPEXTRNFN = 6,
        TYPEGEN = 7,
        internalTYPEXTRNID = 8,
        internalTYPEDERV = 9,
        internalTYPEFPTR = 10,
        internalUnused = 11,
        internalTYPECOLVEC = 12,
        internalTYPEWINDOW = 13,
        internalTYPEBODY = 14,
        TYPESIMPLE = 15
    }
}
