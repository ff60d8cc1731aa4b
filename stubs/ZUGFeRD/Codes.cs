// Stand-in for the code lists of the ZUGFeRD-csharp library (not served here), written from the
// calls of 008_GarriNia (ExportData, UnitMapper). Currency and country codes are those that
// 008's selection lists (GeneralData) offer. An enum's name is the code written to the XML,
// except where a [Description] gives the code.
using System.ComponentModel;

namespace s2industries.ZUGFeRD;

public enum CurrencyCodes
{
    AED, AFN, ALL, AMD, ANG, AOA, ARS, AUD, AWG, AZN, BAM, BBD, BDT, BGN, BHD, BIF, BMD, BND, BOB,
    BOV, BRL, BSD, BTN, BWP, BYN, BZD, CAD, CDF, CHE, CHF, CHW, CLF, CLP, CNY, COP, COU, CRC, CUP,
    CVE, CZK, DJF, DKK, DOP, DZD, EGP, ERN, ETB, EUR, FJD, FKP, GBP, GEL, GHS, GIP, GMD, GNF, GTQ,
    GYD, HKD, HNL, HTG, HUF, IDR, ILS, INR, IQD, IRR, ISK, JMD, JOD, JPY, KES, KGS, KHR, KMF, KPW,
    KRW, KWD, KYD, KZT, LAK, LBP, LKR, LRD, LSL, LYD, MAD, MDL, MGA, MKD, MMK, MNT, MOP, MRU, MUR,
    MVR, MWK, MXN, MXV, MYR, MZN, NAD, NGN, NIO, NOK, NPR, NZD, OMR, PAB, PEN, PGK, PHP, PKR, PLN,
    PYG, QAR, RON, RSD, RUB, RWF, SAR, SBD, SCR, SDG, SEK, SGD, SHP, SLE, SOS, SRD, SSP, STN, SVC,
    SYP, SZL, THB, TJS, TMT, TND, TOP, TRY, TTD, TWD, TZS, UAH, UGX, USD, USN, UYI, UYU, UYW, UZS,
    VED, VES, VND, VUV, WST, XAF, XAG, XAU, XBA, XBB, XBC, XBD, XCD, XDR, XOF, XPD, XPF, XPT, XSU,
    XTS, XUA, YER, ZAR, ZMW, ZWG
}

public enum CountryCodes
{
    AD, AE, AF, AG, AI, AL, AM, AO, AQ, AR, AS, AT, AU, AW, AX, AZ, BA, BB, BD, BE, BF, BG, BH, BI,
    BJ, BL, BM, BN, BO, BQ, BR, BS, BT, BV, BW, BY, BZ, CA, CC, CD, CF, CG, CH, CI, CK, CL, CM, CN,
    CO, CR, CU, CV, CW, CX, CY, CZ, DE, DJ, DK, DM, DO, DZ, EC, EE, EG, EH, ER, ES, ET, FI, FJ, FK,
    FM, FO, FR, GA, GB, GD, GE, GF, GG, GH, GI, GL, GM, GN, GP, GQ, GR, GS, GT, GU, GW, GY, HK, HM,
    HN, HR, HT, HU, ID, IE, IL, IM, IN, IO, IQ, IR, IS, IT, JE, JM, JO, JP, KE, KG, KH, KI, KM, KN,
    KP, KR, KW, KY, KZ, LA, LB, LC, LI, LK, LR, LS, LT, LU, LV, LY, MA, MC, MD, ME, MF, MG, MH, MK,
    ML, MM, MN, MO, MP, MQ, MR, MS, MT, MU, MV, MW, MX, MY, MZ, NA, NC, NE, NF, NG, NI, NL, NO, NP,
    NR, NU, NZ, OM, PA, PE, PF, PG, PH, PK, PL, PM, PN, PR, PS, PT, PW, PY, QA, RE, RO, RS, RU, RW,
    SA, SB, SC, SD, SE, SG, SH, SI, SJ, SK, SL, SM, SN, SO, SR, SS, ST, SV, SX, SY, SZ, TC, TD, TF,
    TG, TH, TJ, TK, TL, TM, TN, TO, TR, TT, TV, TW, TZ, UA, UG, UM, US, UY, UZ, VA, VC, VE, VG, VI,
    VN, VU, WF, WS, XI, YE, YT, ZA, ZM, ZW
}

public enum ZUGFeRDVersion { Version23 }

public enum Profile { Basic, XRechnung }

public enum ZUGFeRDFormats { CII, UBL }

public enum TaxTypes { VAT }

public enum TaxCategoryCodes { S, Z, E, AE, K, G, O, L, M }

public enum TaxRegistrationSchemeID { FC, VA }

public enum TaxExemptionReasonCodes { VATEX_EU_AE, VATEX_EU_G, VATEX_EU_IC, VATEX_EU_O }

public enum SubjectCodes { AAB }

public enum ElectronicAddressSchemeIdentifiers
{
    EM,
    [Description("EM")] SMTP,
    [Description("9930")] VAT,
    [Description("0204")] LeitwegID
}

public enum GlobalIDSchemeIdentifiers
{
    [Description("0088")] SEPA,
    [Description("0204")] LeitwegID
}

/// <summary>Document type codes (UNTDID 1001); the numbers are the values 008's InvoiceTypeCode holds.</summary>
public enum InvoiceType
{
    [Description("326")] PartialInvoice = 20,
    [Description("380")] Invoice = 22,
    [Description("381")] CreditNote = 23,
    [Description("384")] Correction = 26,
    [Description("389")] SelfBilledInvoice = 31,
    [Description("875")] PartialConstructionInvoice = 58,
    [Description("876")] PartialFinalConstructionInvoice = 59,
    [Description("877")] FinalConstructionInvoice = 60
}

/// <summary>Payment means (UNTDID 4461): the value is the code.</summary>
public enum PaymentMeansTypeCodes
{
    InCash = 10, Cheque = 20, CreditTransfer = 30, DebitTransfer = 31, PaymentToBankAccount = 42,
    BankCard = 48, DirectDebit = 49, SEPACreditTransfer = 58, SEPADirectDebit = 59
}

/// <summary>Additional document types (UNTDID 1001): the value is the code.</summary>
public enum AdditionalReferencedDocumentTypeCode
{
    ReferenceNumberOfTheTenderOrLot = 50,
    IDOfTheInvoicedObject = 130
}

/// <summary>Charge reasons (UNTDID 7161); the numbers are those of 008's GeneralData.ChargesReasonCodes.</summary>
public enum ChargeReasonCodes { ZZZ = 0, AAD = 6, AAJ = 11, ABD = 18, ADK = 97, AEH = 122, DL = 148 }

/// <summary>Allowance reasons; the numbers are those of 008's GeneralData.AllowanceReasonCodes (0: no code).</summary>
public enum AllowanceReasonCodes { AAA = 12, AAK = 13, EAB = 14 }

/// <summary>Units (UN/ECE Recommendation 20/21), under the names 008's UnitMapper uses.</summary>
public enum QuantityCodes
{
    [Description("C62")] C62, [Description("C62")] One = C62,
    [Description("MTR")] Meter, [Description("CMT")] Centimetre, [Description("MMT")] Millimetre,
    [Description("KMT")] Kilometre, [Description("MTK")] SquareMetre, [Description("MTQ")] CubicMetre,
    [Description("LTR")] Litre, [Description("KGM")] Kilogram, [Description("TNE")] Tonne,
    [Description("GRM")] Gram, [Description("H87")] Piece, [Description("PR")] Pair,
    [Description("LS")] LumpSum, [Description("HUR")] Hour, [Description("DAY")] Day_General,
    [Description("WEE")] Week, [Description("MON")] Month, [Description("ANN")] Year,
    [Description("P1")] Percent, [Description("XCT")] Carton, [Description("XBX")] Box,
    [Description("XPX")] Pallet, [Description("XPK")] Package, [Description("XPA")] PackItem,
    [Description("XRO")] Roll, [Description("XSA")] Sack, [Description("SET")] Set,
    [Description("XBE")] Bundle, [Description("XST")] Stick, [Description("XCA")] Can,
    [Description("XBO")] Bottle, [Description("XJC")] Jerrycan, [Description("XTU")] Tube,
    [Description("XBJ")] Bucket, [Description("XBA")] Barrel, [Description("XDR")] Drum,
    [Description("XCR")] Crate, [Description("XBG")] Bag
}
