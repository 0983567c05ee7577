/*
 * Lists ICAO location prefixes as enum members, with UNKNOWN first so it takes value 0, the
 * default of an unset field.
 */
namespace GaltaRa.Common.Aviation.Navigation
{
    /// <summary>
    /// ICAO location prefixes; one-letter values stand for a whole first letter.
    /// </summary>
    public enum ICAO_REGION
    {
        /// <summary>
        /// Members run alphabetically, and one-letter members such as C, K, U, Y and Z sit where
        /// their letter sorts. Each member's numeric value comes from its position, so inserting
        /// one shifts every later value.
        /// </summary>
        UNKNOWN, AG, AN, AY, AL, BG, BI, BK, C, DA, DB, DF, DG, DI, DN, DR, DT, DX, EB, ED, EE, EF, EG, EH,
        EI, EL, EN, EP, ES, ET, EV, EY, FA, FB, FC, FD, FE, FG, FH, FI, FJ, FK, FL, FN, FO, FP, FQ, FS, FT,
        FV, FW, FX, FY, FZ, GA, GB, GC, GF, GG, GL, GM, GO, GQ, GS, GU, GV, HA, HB, HC, HD, HE, HH, HK, HL,
        HR, HS, HT, HU, K, LA, LB, LC, LD, LE, LF, LG, LH, LI, LJ, LK, LL, LM, LN, LO, LP, LQ, LR, LS, LT,
        LU, LV, LW, LX, LY, LZ, MB, MD, MG, MH, MK, MM, MN, MP, MR, MS, MT, MU, MW, MY, MZ, NC, NF, NG, NI,
        NL, NS, NT, NV, NW, NZ, OA, OB, OE, OI, OJ, OK, OL, OM, OO, OP, OR, OS, OT, OY, PA, PB, PC, PF, PG,
        PH, PJ, PK, PL, PM, PO, PP, PT, PW, RC, RJ, RK, RO, RP, SA, SB, SC, SD, SE, SF, SG, SH, SI, SJ, SK,
        SL, SM, SN, SO, SP, SS, SU, SV, SW, SY, TA, TB, TD, TF, TG, TI, TJ, TK, TL, TN, TQ, TR, TT, TU, TV,
        TX, U, UA, UB, UC, UD, UG, UK, UM, UT, VA, VC, VD, VE, VG, VH, VI, VL, VM, VN, VO, VQ, VR, VT, VV,
        VY, WA, WB, WI, WM, WP, WQ, WR, WS, Y, Z, ZK, ZM
    }
}
