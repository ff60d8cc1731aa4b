/*
 * Holds the fixed lookup data that the input panes offer as choices. It covers VAT options with
 * their rates and category codes, unit labels, allowance and charge labels mapped to integer
 * codes, and lists of currencies, countries and German states. Everything is static and is filled
 * once, when the type is first used, with the field initializers running in declaration order.
 * GetVATOption is the only logic: it turns a label picked from VATCategories back into its full
 * VATOption. Nothing here writes to these fields after initialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarriNia.UI;

/// <summary>
/// The record has no instance state, so all use goes through its static members, and record
/// equality and copying play no part. The fields are readonly references only: the List and
/// Dictionary objects behind them can still be changed, and every consumer sees any change for the
/// rest of the process. In Currencies and Countries the code is the last parenthesized group. Some
/// names carry their own parentheses, so "Mexican Unidad de Inversion (UDI) (MXV)" yields MXV, not
/// UDI. Countries is sorted by code except for the two entries appended at its end. States carries
/// no codes.
/// </summary>
public record GeneralData
{
    /// https://www.unece.org/fileadmin/DAM/trade/untdid/d16b/tred/tred5305.htm
    public static readonly IReadOnlyList<VATOption> VATOptions = new List<VATOption>
    {
        new() { DisplayName = "19% (Normalsatz)", Rate = 19.0m, CategoryCode = "S", RequiresExemptionReason = false },
        new() { DisplayName = "7% (Reduziert)", Rate = 7.0m, CategoryCode = "S", RequiresExemptionReason = false },
        new() { DisplayName = "0% (Umkehrung der Steuerschuldnerschaft)", Rate = 0.0m, CategoryCode = "AE", RequiresExemptionReason = true },
        new() { DisplayName = "0% (Steuerbefreit)", Rate = 0.0m, CategoryCode = "E", RequiresExemptionReason = true },
        new() { DisplayName = "0% (Ausfuhrlieferung)", Rate = 0.0m, CategoryCode = "G", RequiresExemptionReason = true },
        new() { DisplayName = "0% (Innergemeinschaftliche Lieferung)", Rate = 0.0m, CategoryCode = "K", RequiresExemptionReason = true },
        new() { DisplayName = "0% (Außerhalb des Steuerbereichs)", Rate = 0.0m, CategoryCode = "O", RequiresExemptionReason = true },
        new() { DisplayName = "0% (Nullsteuersatz)", Rate = 0.0m, CategoryCode = "Z", RequiresExemptionReason = false }
    };

    /// <summary>
    /// Projects VATOptions to its display labels in the same order, so index i here and in
    /// VATOptions refer to the same option. This initializer reads VATOptions during static
    /// initialization, which works only because VATOptions is declared above it. Moved above
    /// VATOptions, it would see null and type initialization would fail. The labels are all
    /// distinct, so every string here resolves through GetVATOption.
    /// </summary>
    public static readonly List<string> VATCategories = VATOptions.Select(x => x.DisplayName).ToList();

    /// <summary>
    /// The label is the lookup key because it is the only field that is unique across the eight
    /// options. "S" is shared by the 19% and 7% entries, and six entries have Rate 0.0, so neither
    /// Rate nor CategoryCode alone identifies an option. RequiresExemptionReason is true for the
    /// five zero-rate entries coded AE, E, G, K and O, and false for Z and both S entries.
    /// </summary>
    public static VATOption GetVATOption(string displayName)
    {
        // The comparison is ordinal and case-sensitive, so "19% (normalsatz)", or a label with
        // extra spaces, matches nothing. A null displayName compares unequal to every label rather
        // than throwing here.
        VATOption? option = VATOptions.FirstOrDefault(x => string.Equals(x.DisplayName, displayName, StringComparison.Ordinal));

        // An unknown or null label ends here as an ArgumentException that names the parameter,
        // never as a null return. Callers holding free text must catch it or check VATCategories
        // first.
        if (option is null)
            throw new ArgumentException($"Unbekannte Umsatzsteueroption: '{displayName}'.", nameof(displayName));

        // By this point option is non-null, so the method never returns null.
        return option;
    }
    #region Lists

    /// <summary>
    /// Unit labels, grouped by kind as the inline comments mark. They are plain display strings
    /// with no code attached here, so the exact text selected is what callers receive. No label
    /// appears twice.
    /// </summary>
    public static readonly List<string> UnitCodeTypes = new()
    {
        "m²", "m³", "m", "lfm", "cm", "mm", "km",    // Fläche, Volumen, Länge in SI Einheiten
        "l", "kg", "t", "g",                        // Volumen, Masse
        "Stk", "Paar", "psch", "Anl",               // Anzahl & Ganze Einheiten
        "h", "Std", "Tag", "Woche", "Monat", "Jahr",// Zeit
        "%",                                        // Prozent
        "Karton", "Box", "Palette", "Paket", "Packung", "Rolle", "Sack",
        "Set", "Satz", "Bund", "Stange", "Dose", "Flasche", "Kanister", "Tube", "Eimer", "Fass", "Trommel", "Kiste", "Beutel" 
    };

    /// <summary>
    /// Keys are the German labels shown for allowances, and values are their integer reason codes.
    /// Lookups use the default string comparer, so they are exact and case-sensitive, and the
    /// indexer throws KeyNotFoundException for an unknown label. "Beschleunigungsbonus" maps to 0,
    /// and a failed TryGetValue also sets its out value to 0, so the two cases look the same unless
    /// the bool result is checked. No label appears in both this map and ChargesReasonCodes.
    /// </summary>
    public static readonly Dictionary<string, int> AllowanceReasonCodes = new()
    {
        ["Pauschalnachlass / Baustellenrabatt"] = 13,    // AAK "Volume rebate" ähnlich, aber für pauschale Nachlässe 
        ["Sondernachlass(GU - Rabatt)"] = 14,            // EAB "Special agreement discount" - Exakt für negotiated Rabatte
        ["Materialpreisnachlass"] = 12,                  // AAA "Price agreement allowance" - Deckt Materialpreisnachlässe ab
        ["Beschleunigungsbonus"] = 0,                    // No code, falls UStG-konform ("Standard"); 70 = "Incentive allowance"
    };

    /// <summary>
    /// Same label-to-code shape and lookup rules as AllowanceReasonCodes, but for charges. All six
    /// values are non-zero and distinct, so a 0 taken from this map can only come from a failed
    /// TryGetValue.
    /// </summary>
    public static readonly Dictionary<string, int> ChargesReasonCodes = new()
    {
        ["Anfahrtspauschale / Transport"] = 122,     // AEH "Goods transportation" 
        ["Rüstkosten / Baustelleneinrichtung"] = 6,  // AAD "Special construction charge" 
        ["Gerätezuschlag / Werkzeugkosten"] = 11,     // AAJ "Cost of specialised tools charge" 
        ["Erschwerniszuschlag"] = 18,                 // ABD "Difficult working conditions charge" 
        ["Reinigungsgebühr"] = 97,                   // ADK "Cleaning charge" 
        ["Verpackung / Paletten"] = 148              // DL "Packaging"
    };

    #endregion

    /// <summary>
    /// Electronic Currency on https://www.vic.eu/unece_docs/rec/rec09/add1/Rec9_add1_Annex_II_v2_8.pdf
    /// Used with: ISO 4217 Code list (<a href="https://www.six-group.com/en/products-services/financial-information/market-reference-data/data-standards.html#scrollTo=currency-codes">maintenance agency SIX Financial Information</a>).
    /// </summary>
    public static readonly List<string> Currencies = new List<string>
    {
        "UAE Dirham (AED)",
        "Afghani (AFN)",
        "Lek (ALL)",
        "Armenian Dram (AMD)",
        "Netherlands Antillean Guilder (ANG)",
        "Kwanza (AOA)",
        "Argentine Peso (ARS)",
        "Australian Dollar (AUD)",
        "Aruban Florin (AWG)",
        "Azerbaijan Manat (AZN)",
        "Convertible Mark (BAM)",
        "Barbados Dollar (BBD)",
        "Taka (BDT)",
        "Bulgarian Lev (BGN)",
        "Bahraini Dinar (BHD)",
        "Burundi Franc (BIF)",
        "Bermudian Dollar (BMD)",
        "Brunei Dollar (BND)",
        "Boliviano (BOB)",
        "Mvdol (BOV)",
        "Brazilian Real (BRL)",
        "Bahamian Dollar (BSD)",
        "Ngultrum (BTN)",
        "Pula (BWP)",
        "Belarusian Ruble (BYN)",
        "Belize Dollar (BZD)",
        "Canadian Dollar (CAD)",
        "Congolese Franc (CDF)",
        "WIR Euro (CHE)",
        "Swiss Franc (CHF)",
        "WIR Franc (CHW)",
        "Unidad de Fomento (CLF)",
        "Chilean Peso (CLP)",
        "Yuan Renminbi (CNY)",
        "Colombian Peso (COP)",
        "Unidad de Valor Real (COU)",
        "Costa Rican Colon (CRC)",
        "Cuban Peso (CUP)",
        "Cabo Verde Escudo (CVE)",
        "Czech Koruna (CZK)",
        "Djibouti Franc (DJF)",
        "Danish Krone (DKK)",
        "Dominican Peso (DOP)",
        "Algerian Dinar (DZD)",
        "Egyptian Pound (EGP)",
        "Nakfa (ERN)",
        "Ethiopian Birr (ETB)",
        "Euro (EUR)",
        "Fiji Dollar (FJD)",
        "Falkland Islands Pound (FKP)",
        "Pound Sterling (GBP)",
        "Lari (GEL)",
        "Ghana Cedi (GHS)",
        "Gibraltar Pound (GIP)",
        "Dalasi (GMD)",
        "Guinean Franc (GNF)",
        "Quetzal (GTQ)",
        "Guyana Dollar (GYD)",
        "Hong Kong Dollar (HKD)",
        "Lempira (HNL)",
        "Gourde (HTG)",
        "Forint (HUF)",
        "Rupiah (IDR)",
        "New Israeli Sheqel (ILS)",
        "Indian Rupee (INR)",
        "Iraqi Dinar (IQD)",
        "Iranian Rial (IRR)",
        "Iceland Krona (ISK)",
        "Jamaican Dollar (JMD)",
        "Jordanian Dinar (JOD)",
        "Yen (JPY)",
        "Kenyan Shilling (KES)",
        "Som (KGS)",
        "Riel (KHR)",
        "Comorian Franc (KMF)",
        "North Korean Won (KPW)",
        "Won (KRW)",
        "Kuwaiti Dinar (KWD)",
        "Cayman Islands Dollar (KYD)",
        "Tenge (KZT)",
        "Lao Kip (LAK)",
        "Lebanese Pound (LBP)",
        "Sri Lanka Rupee (LKR)",
        "Liberian Dollar (LRD)",
        "Loti (LSL)",
        "Libyan Dinar (LYD)",
        "Moroccan Dirham (MAD)",
        "Moldovan Leu (MDL)",
        "Malagasy Ariary (MGA)",
        "Denar (MKD)",
        "Kyat (MMK)",
        "Tugrik (MNT)",
        "Pataca (MOP)",
        "Ouguiya (MRU)",
        "Mauritius Rupee (MUR)",
        "Rufiyaa (MVR)",
        "Malawi Kwacha (MWK)",
        "Mexican Peso (MXN)",
        "Mexican Unidad de Inversion (UDI) (MXV)",
        "Malaysian Ringgit (MYR)",
        "Mozambique Metical (MZN)",
        "Namibia Dollar (NAD)",
        "Naira (NGN)",
        "Cordoba Oro (NIO)",
        "Norwegian Krone (NOK)",
        "Nepalese Rupee (NPR)",
        "New Zealand Dollar (NZD)",
        "Rial Omani (OMR)",
        "Balboa (PAB)",
        "Sol (PEN)",
        "Kina (PGK)",
        "Philippine Peso (PHP)",
        "Pakistan Rupee (PKR)",
        "Zloty (PLN)",
        "Guarani (PYG)",
        "Qatari Rial (QAR)",
        "Romanian Leu (RON)",
        "Serbian Dinar (RSD)",
        "Russian Ruble (RUB)",
        "Rwanda Franc (RWF)",
        "Saudi Riyal (SAR)",
        "Solomon Islands Dollar (SBD)",
        "Seychelles Rupee (SCR)",
        "Sudanese Pound (SDG)",
        "Swedish Krona (SEK)",
        "Singapore Dollar (SGD)",
        "Saint Helena Pound (SHP)",
        "Sierra Leone (new valuation 2022) (SLE)",
        "Somali Shilling (SOS)",
        "Surinam Dollar (SRD)",
        "South Sudanese Pound (SSP)",
        "Dobra (STN)",
        "El Salvador Colon (SVC)",
        "Syrian Pound (SYP)",
        "Lilangeni (SZL)",
        "Baht (THB)",
        "Somoni (TJS)",
        "Turkmenistan New Manat (TMT)",
        "Tunisian Dinar (TND)",
        "Pa’anga (TOP)",
        "Turkish Lira (TRY)",
        "Trinidad and Tobago Dollar (TTD)",
        "New Taiwan Dollar (TWD)",
        "Tanzanian Shilling (TZS)",
        "Hryvnia (UAH)",
        "Uganda Shilling (UGX)",
        "US Dollar (USD)",
        "US Dollar (Next day) (USN)",
        "Uruguay Peso en Unidades Indexadas (UI) (UYI)",
        "Peso Uruguayo (UYU)",
        "Unidad Previsional (UYW)",
        "Uzbekistan Sum (UZS)",
        "Bolívar Soberano, new valuation (VED)",
        "Bolívar Soberano (VES)",
        "Dong (VND)",
        "Vatu (VUV)",
        "Tala (WST)",
        "CFA Franc BEAC (XAF)",
        "Silver (XAG)",
        "Gold (XAU)",
        "Bond Markets Unit European Composite Unit (EURCO) (XBA)",
        "Bond Markets Unit European Monetary Unit (E.M.U.-6) (XBB)",
        "Bond Markets Unit European Unit of Account 9 (E.U.A.-9) (XBC)",
        "Bond Markets Unit European Unit of Account 17 (E.U.A.-17) (XBD)",
        "East Caribbean Dollar (XCD)",
        "SDR (Special Drawing Right) (XDR)",
        "CFA Franc BCEAO (XOF)",
        "Palladium (XPD)",
        "CFP Franc (XPF)",
        "Platinum (XPT)",
        "Sucre (XSU)",
        "Codes specifically reserved for testing purposes (XTS)",
        "ADB Unit of Account (XUA)",
        "Yemeni Rial (YER)",
        "Rand (ZAR)",
        "Zambian Kwacha (ZMW)",
        "Zimbabwe Gold (ZWG)"
    };

    /// <summary>
    /// Electronic Countries on https://www.vic.eu/unece_docs/rec/rec09/add1/Rec9_add1_Annex_II_v2_8.pdf
    /// Used with: ISO 3166-1 (maintenance agency: International Organization for Standardization (ISO)).
    /// </summary>
    public static readonly List<string> Countries = new List<string>
    {
        "Andorra (AD)",  
        "United Arab Emirates (the) (AE)",  
        "Afghanistan (AF)",  
        "Antigua and Barbuda (AG)",  
        "Anguilla (AI)",  
        "Albania (AL)",  
        "Armenia (AM)",  
        "Angola (AO)",  
        "Antarctica (AQ)",  
        "Argentina (AR)",  
        "American Samoa (AS)",  
        "Austria (AT)",  
        "Australia (AU)",  
        "Aruba (AW)",  
        "Åland Islands (AX)",  
        "Azerbaijan (AZ)",  
        "Bosnia and Herzegovina (BA)",  
        "Barbados (BB)",  
        "Bangladesh (BD)",  
        "Belgium (BE)",  
        "Burkina Faso (BF)",  
        "Bulgaria (BG)",  
        "Bahrain (BH)",  
        "Burundi (BI)",  
        "Benin (BJ)",  
        "Saint Barthélemy (BL)",  
        "Bermuda (BM)",  
        "Brunei Darussalam (BN)",  
        "Bolivia (Plurinational State of) (BO)", 
        "Caribbean Netherlands (BQ)", 
        "Brazil (BR)",  
        "Bahamas (the) (BS)",  
        "Bhutan (BT)",  
        "Bouvet Island (BV)",  
        "Botswana (BW)",  
        "Belarus (BY)",  
        "Belize (BZ)",  
        "Canada (CA)",  
        "Cocos (Keeling) Islands (the) (CC)",  
        "Congo (the Democratic Republic of the) (CD)", 
        "Central African Republic (the) (CF)", 
        "Congo (the) (CG)",  
        "Switzerland (CH)",  
        "Côte d'Ivoire (CI)",  
        "Cook Islands (the) (CK)",  
        "Chile (CL)",  
        "Cameroon (CM)",  
        "China (CN)",  
        "Colombia (CO)",  
        "Costa Rica (CR)",  
        "Cuba (CU)",  
        "Cabo Verde (CV)",  
        "Curaçao (CW)",  
        "Christmas Island (CX)",  
        "Cyprus (CY)",  
        "Czechia (CZ)",  
        "Deutschland (DE)",
        "Djibouti (DJ)",  
        "Denmark (DK)",  
        "Dominica (DM)",  
        "Dominican Republic (the) (DO)", 
        "Algeria (DZ)",  
        "Ecuador (EC)",  
        "Estonia (EE)",  
        "Egypt (EG)",  
        "Western Sahara (EH)",  
        "Eritrea (ER)",  
        "Spain (ES)",  
        "Ethiopia (ET)",  
        "Finland (FI)",  
        "Fiji (FJ)",  
        "Falkland Islands (the) [Malvinas] (FK)", 
        "Micronesia (Federated States of) (FM)", 
        "Faroe Islands (the) (FO)", 
        "France (FR)",  
        "Gabon (GA)",  
        "United Kingdom of Great Britain and Northern Ireland (the) (GB)", 
        "Grenada (GD)",  
        "Georgia (GE)",  
        "French Guiana (GF)",  
        "Guernsey (GG)",  
        "Ghana (GH)",  
        "Gibraltar (GI)",  
        "Greenland (GL)",  
        "Gambia (the) (GM)",  
        "Guinea (GN)",  
        "Guadeloupe (GP)",  
        "Equatorial Guinea (GQ)",  
        "Greece (GR)",  
        "South Georgia and the South Sandwich Islands (GS)", 
        "Guatemala (GT)",  
        "Guam (GU)",  
        "Guinea-Bissau (GW)",  
        "Guyana (GY)",  
        "Hong Kong (HK)",  
        "Heard Island and McDonald Islands (HM)", 
        "Honduras (HN)",  
        "Croatia (HR)",  
        "Haiti (HT)",  
        "Hungary (HU)",  
        "Indonesia (ID)",  
        "Ireland (IE)",  
        "Israel (IL)",  
        "Isle of Man (IM)",  
        "India (IN)",  
        "British Indian Ocean Territory (the) (IO)",  
        "Iraq (IQ)",  
        "Iran (Islamic Republic of) (IR)",  
        "Iceland (IS)",  
        "Italy (IT)",  
        "Jersey (JE)",  
        "Jamaica (JM)",  
        "Jordan (JO)",  
        "Japan (JP)",  
        "Kenya (KE)",  
        "Kyrgyzstan (KG)",  
        "Cambodia (KH)",  
        "Kiribati (KI)",  
        "Comoros (the) (KM)", 
        "Saint Kitts and Nevis (KN)", 
        "Korea (the Democratic People's Republic of) (KP)", 
        "Korea (the Republic of) (KR)", 
        "Kuwait (KW)",  
        "Cayman Islands (the) (KY)", 
        "Kazakhstan (KZ)",  
        "Lao People's Democratic Republic (the) (LA)", 
        "Lebanon (LB)",  
        "Saint Lucia (LC)",  
        "Liechtenstein (LI)",  
        "Sri Lanka (LK)",  
        "Liberia (LR)",  
        "Lesotho (LS)",  
        "Lithuania (LT)",  
        "Luxembourg (LU)",  
        "Latvia (LV)",  
        "Libya (LY)",  
        "Morocco (MA)",  
        "Monaco (MC)",  
        "Moldova (the Republic of) (MD)", 
        "Montenegro (ME)",  
        "Saint Martin (French part) (MF)", 
        "Madagascar (MG)",  
        "Marshall Islands (the) (MH)", 
        "North Macedonia (MK)",  
        "Mali (ML)",  
        "Myanmar (MM)",  
        "Mongolia (MN)",  
        "Macao (MO)",  
        "Northern Mariana Islands (the) (MP)", 
        "Martinique (MQ)",  
        "Mauritania (MR)",  
        "Montserrat (MS)",  
        "Malta (MT)",  
        "Mauritius (MU)",  
        "Maldives (MV)",  
        "Malawi (MW)",  
        "Mexico (MX)",  
        "Malaysia (MY)",  
        "Mozambique (MZ)",  
        "Namibia (NA)",  
        "New Caledonia (NC)",  
        "Niger (the) (NE)",  
        "Norfolk Island (NF)",  
        "Nigeria (NG)",  
        "Nicaragua (NI)",  
        "Netherlands (the) (NL)",  
        "Norway (NO)",  
        "Nepal (NP)",  
        "Nauru (NR)",  
        "Niue (NU)",  
        "New Zealand (NZ)",  
        "Oman (OM)",  
        "Panama (PA)",  
        "Peru (PE)",  
        "French Polynesia (PF)",  
        "Papua New Guinea (PG)",  
        "Philippines (the) (PH)",  
        "Pakistan (PK)",  
        "Poland (PL)",  
        "Saint Pierre and Miquelon (PM)",  
        "Pitcairn (PN)",  
        "Puerto Rico (PR)",  
        "Palestine, State of (PS)",  
        "Portugal (PT)",  
        "Palau (PW)",  
        "Paraguay (PY)",  
        "Qatar (QA)",  
        "Réunion (RE)",  
        "Romania (RO)",  
        "Serbia (RS)",  
        "Russia (the Federation) (RU)", 
        "Rwanda (RW)",  
        "Saudi Arabia (SA)",  
        "Solomon Islands (SB)",  
        "Seychelles (SC)",  
        "Sudan (the) (SD)",  
        "Sweden (SE)",  
        "Singapore (SG)",  
        "Saint Helena, Ascension and Tristan da Cunha (SH)", 
        "Slovenia (SI)",  
        "Svalbard and Jan Mayen (SJ)",  
        "Slovakia (SK)",  
        "Sierra Leone (SL)",  
        "San Marino (SM)",  
        "Senegal (SN)",  
        "Somalia (SO)",  
        "Suriname (SR)",  
        "South Sudan (SS)",  
        "Sao Tome and Principe (ST)",  
        "El Salvador (SV)",  
        "Sint Maarten (Dutch part) (SX)",  
        "Syrian Arab Republic (SY)",  
        "Eswatini (SZ)",  
        "Turks and Caicos Islands (the) (TC)", 
        "Chad (TD)",  
        "French Southern Territories (the) (TF)", 
        "Togo (TG)",  
        "Thailand (TH)",  
        "Tajikistan (TJ)",  
        "Tokelau (TK)",  
        "Timor-Leste (TL)",  
        "Turkmenistan (TM)",  
        "Tunisia (TN)",  
        "Tonga (TO)",  
        "Turkey (TR)",  
        "Trinidad and Tobago (TT)",  
        "Tuvalu (TV)",  
        "Taiwan (Province of China) (TW)", 
        "Tanzania, United Republic of (TZ)", 
        "Ukraine (UA)",  
        "Uganda (UG)",  
        "United States Minor Outlying Islands (the) (UM)", 
        "United States of America (the) (US)", 
        "Uruguay (UY)",  
        "Uzbekistan (UZ)",  
        "Holy See (the) (VA)",  
        "Saint Vincent and the Grenadines (VC)", 
        "Venezuela (Bolivarian Republic of) (VE)", 
        "Virgin Islands (British) (VG)", 
        "Virgin Islands (U.S.) (VI)",  
        "Vietnam (VN)",  
        "Vanuatu (VU)",  
        "Wallis and Futuna (WF)", 
        "Samoa (WS)",  
        "Yemen (YE)",  
        "Mayotte (YT)",  
        "South Africa (ZA)",  
        "Zambia (ZM)",  
        "Zimbabwe (ZW)",  
        "Kosovo (1A)", // Das „1A“ ist ein „User Assigned Code“ für das Kosovo
        "United Kingdom (Northern Ireland) (XI)" // 𝑋𝐼 reserved for special uses on national level, e.g. official geographic entities not defined as country by ISO 3166-1
    };
    
    /// <summary>
    /// The 16 states of Germany.
    /// </summary>
    public static readonly List<string> States = new List<string>
    {
        "Baden-Württemberg",
        "Bayern",
        "Berlin",
        "Brandenburg",
        "Bremen",
        "Hamburg",
        "Hessen",
        "Mecklenburg-Vorpommern",
        "Niedersachsen",
        "Nordrhein-Westfalen",
        "Rheinland-Pfalz",
        "Saarland",
        "Sachsen",
        "Sachsen-Anhalt",
        "Schleswig-Holstein",
        "Thüringen"
    };
}
