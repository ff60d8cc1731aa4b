/*
 * Turns the invoice data held in the company, invoice, charge, advance-payment, misc and line-item
 * objects into an e-invoice descriptor, then writes that descriptor out in one of three ways.
 * ExportInvoice either exports a Word document to a temporary PDF and has the library combine it
 * with the descriptor, or saves the descriptor as CII XML for the XRechnung profile.
 * ExportXInvoice saves UBL XML and then reshapes some elements with LINQ to XML before writing the
 * file. Both export methods build the descriptor themselves through ExportDataDescriptor. Each
 * such call replaces the running totals in _exportInvoiceData, and it sets null rounding and
 * prepaid amounts in the shared misc object to zero.
 */
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace GarriNia
{
    public class ExportData
    {
        /// <summary>
        /// The six input objects are only read by ExportDataDescriptor, apart from the rounding and
        /// prepaid amounts on the misc object, which that method sets to zero when they are null.
        /// </summary>
        private readonly CompanyData _companyData;
        private readonly InvoiceData _invoiceData;
        private readonly MiscData _miscData;
        private readonly AdvancedPaymentData _advancedPaymentData;
        private readonly AdditionalChargesData _additionalChargesData;
        private readonly InvoiceLineItems _invoiceLineItems;

        /// <summary>
        /// Holds the running totals and the per-category VAT groups of the last descriptor build;
        /// ExportDataDescriptor replaces it at the start of every call, so its values only describe
        /// the most recent export.
        /// </summary>
        private ExportInvoiceData _exportInvoiceData;

        public ExportData(
            CompanyData companyData,
            InvoiceData invoiceData,
            AdditionalChargesData additionalChargesData,
            AdvancedPaymentData advancedPaymentData,
            MiscData miscData,
            InvoiceLineItems invoiceLineItems
        )
        {
            // The constructor only stores the references, so any later change to these objects
            // shows up in the next export.
            _invoiceData = invoiceData;
            _companyData = companyData;
            _advancedPaymentData = advancedPaymentData;
            _additionalChargesData = additionalChargesData;
            _miscData = miscData;
            _invoiceLineItems = invoiceLineItems;
            _exportInvoiceData = new ExportInvoiceData();                    // .LineTotalAmount ist das "Zwischensumme (line total sum)"
        }

        // Verwaltet den Export (temporäres PDF, Descriptor-Erstellung, xRechnung)
        public async Task ExportInvoice(string exportPath, NetOffice.WordApi.Document doc, bool isXRechnung)
        {
            // Both arguments are checked before anything is built or written, so a bad call leaves
            // no temporary file and no output file behind.
            if (doc == null) throw new ArgumentException(nameof(doc));
            if (string.IsNullOrWhiteSpace(exportPath)) throw new ArgumentException("Der Pfad darf nicht leer sein.", nameof(exportPath));

            // Both branches below replace this descriptor with a freshly built one before it is
            // used.
            var descriptor = new s2industries.ZUGFeRD.InvoiceDescriptor();

            if (!isXRechnung)
            {
                // Erstellung eines konformen, einmaligen Dokumenten-Pfades für das temporäre PDF
                string tempPDFPath = Path.Combine(Path.GetTempPath(), $"GarriNia_{Guid.NewGuid():N}.pdf");
                try
                {
                    // Word writes the visible invoice as a PDF to the temporary path; this PDF is
                    // the base document the library writes the invoice data onto.
                    doc.ExportAsFixedFormat(tempPDFPath, NetOffice.WordApi.Enums.WdExportFormat.wdExportFormatPDF);
                    // The check stops the export with an IOException if Word produced no file,
                    // before any descriptor is built.
                    if (!File.Exists(tempPDFPath)) throw new IOException("Die temporäre PDF-Datei konnte nicht erstellt werden.");

                    // The descriptor is built only after the PDF exists, so a failure while
                    // mapping the data still reaches the finally block and the temporary file is
                    // removed.
                    descriptor = ExportDataDescriptor();
                    // Writes the result to exportPath with ZUGFeRD version 2.3, the Basic profile
                    // and the CII syntax, using the temporary PDF as input.
                    await s2industries.ZUGFeRD.PDF.InvoicePdfProcessor.SaveToPdfAsync(
                        exportPath,
                        s2industries.ZUGFeRD.ZUGFeRDVersion.Version23,
                        s2industries.ZUGFeRD.Profile.Basic,
                        s2industries.ZUGFeRD.ZUGFeRDFormats.CII,
                        tempPDFPath,
                        descriptor
                    );
                }
                finally
                {
                    // Errors while deleting are swallowed so that they cannot hide an exception
                    // thrown inside the try block; a file that cannot be deleted stays in the temp
                    // folder.
                    try { if (File.Exists(tempPDFPath)) File.Delete(tempPDFPath); } catch { /* Aufräumen fehlgeschlagen */ }
                }
            }
            else
            {

                // The XRechnung path needs no Word export; only the XML is written.
                descriptor = ExportDataDescriptor();
                // FileMode.Create replaces an existing file at exportPath, and the using block
                // closes the stream even when Save throws.
                using (var stream = new FileStream(exportPath, FileMode.Create, FileAccess.Write))
                {
                    // Uses the same version and CII syntax as the PDF path, but with the XRechnung
                    // profile instead of Basic.
                    descriptor.Save(
                        stream,
                        s2industries.ZUGFeRD.ZUGFeRDVersion.Version23,
                        s2industries.ZUGFeRD.Profile.XRechnung,
                        s2industries.ZUGFeRD.ZUGFeRDFormats.CII
                    );
                }
            }
        }
        /// <summary>
        /// Writes UBL XML with the XRechnung profile to exportPath. The library output is first
        /// loaded into an XDocument and reshaped in three steps before the whole document is saved.
        /// </summary>
        public void ExportXInvoice(string exportPath)
        {
            // 1. Descriptor ES-Rechnung erstellen
            var descriptor = ExportDataDescriptor();

            // 2. UBL XML physisch generieren
            using var stream = new MemoryStream();
            // The XML goes to a memory stream first, because the elements still have to be changed
            // before anything reaches the file.
            descriptor.Save(
                stream,
                s2industries.ZUGFeRD.ZUGFeRDVersion.Version23,
                s2industries.ZUGFeRD.Profile.XRechnung,
                s2industries.ZUGFeRD.ZUGFeRDFormats.UBL
            );
            // After Save the stream position is at the end; without resetting it, XDocument.Load
            // would read from there and find no document.
            stream.Position = 0;

            // The two namespaces are the UBL aggregate (cac) and basic (cbc) component namespaces;
            // every element lookup below needs the matching prefix or it finds nothing.
            var doc = XDocument.Load(stream);
            XNamespace cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
            XNamespace cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";

            // Fix 1: PayeeParty -> Party
            var payeeParty = doc.Descendants(cac + "PayeeParty").FirstOrDefault();
            // The children of a nested cac:Party are moved up into cac:PayeeParty itself and the
            // wrapper is dropped. When there is no payee or no nested Party, the document stays as
            // it is.
            if (payeeParty != null)
            {
                var party = payeeParty.Element(cac + "Party");
                if (party != null)
                {
                    // Add runs before Remove so the children are copied while their old parent
                    // still exists; after Remove only the copies under PayeeParty remain.
                    payeeParty.Add(party.Elements());
                    party.Remove();
                }
            }

            // Fix 2: TaxRepresentativeParty -> Party
            var taxRepParty = doc.Descendants(cac + "TaxRepresentativeParty").FirstOrDefault();
            // Same unwrapping as for the payee, then the tax representative gets its VAT number as
            // a cac:PartyTaxScheme in place of its legal entity element.
            if (taxRepParty != null)
            {
                var party = taxRepParty.Element(cac + "Party");
                if (party != null)
                {
                    taxRepParty.Add(party.Elements());
                    party.Remove();
                }

                // The null-conditional removal does nothing when the element is absent.
                taxRepParty.Element(cac + "PartyLegalEntity")?.Remove();

                // The VAT number is read back from the descriptor, where ExportDataDescriptor
                // stored it with scheme VA only when both the representative name and the VAT ID
                // were given. When none is found, no PartyTaxScheme is added.
                var vatReg = descriptor.SellerTaxRepresentativeTaxRegistration?.FirstOrDefault(t => t.SchemeID == s2industries.ZUGFeRD.TaxRegistrationSchemeID.VA);
                if (vatReg != null && !string.IsNullOrWhiteSpace(vatReg.No))
                {
                    // The element holds the VAT number as cbc:CompanyID and the fixed tax scheme
                    // ID "VAT".
                    var taxScheme = new XElement(cac + "PartyTaxScheme",
                        new XElement(cbc + "CompanyID", vatReg.No),
                        new XElement(cac + "TaxScheme", new XElement(cbc + "ID", "VAT"))
                    );
                    taxRepParty.Add(taxScheme);
                }
            }

            // Fix 3: AdditionalDocumentReference (BT-17 Tenderungsreferenz)
            var additionalRefs = doc.Descendants(cac + "AdditionalDocumentReference").ToList();
            // ToList takes a snapshot first, because elements are removed inside the loop and
            // removing them while enumerating Descendants directly would break the enumeration.
            foreach (var addRef in additionalRefs)
            {
                var typeCode = addRef.Element(cbc + "DocumentTypeCode")?.Value;
                var idElement = addRef.Element(cbc + "ID");
                // The schemeID and schemeAgencyID attributes are stripped from every additional
                // reference ID, not only from the tender references.
                idElement?.Attribute("schemeID")?.Remove();
                idElement?.Attribute("schemeAgencyID")?.Remove();
                // Type code "50" marks the tender or lot reference that ExportDataDescriptor adds
                // with ReferenceNumberOfTheTenderOrLot. Such an entry is removed and its ID is
                // written again as cac:OriginatorDocumentReference.
                if (typeCode == "50")
                {
                    var id = idElement?.Value;
                    addRef.Remove();
                    // A tender reference with a blank ID is removed without a replacement.
                    if (!string.IsNullOrWhiteSpace(id))
                    {
                        var origDocRef = new XElement(cac + "OriginatorDocumentReference",
                            new XElement(cbc + "ID", id)
                        );

                        // The anchor is searched after the current reference has been removed, so
                        // it never finds that reference. The order of preference is the contract
                        // reference, then any remaining additional reference, then the project
                        // reference, and the new element goes before the first one found.
                        var anchorNode = doc.Descendants(cac + "ContractDocumentReference").FirstOrDefault()
                                      ?? doc.Descendants(cac + "AdditionalDocumentReference").FirstOrDefault()
                                      ?? doc.Descendants(cac + "ProjectReference").FirstOrDefault();
                        // Without any of those anchors the element is placed after
                        // cac:OrderReference; if that is also missing, the tender reference is
                        // lost from the output.
                        if (anchorNode != null) anchorNode.AddBeforeSelf(origDocRef);
                        else doc.Descendants(cac + "OrderReference").FirstOrDefault()?.AddAfterSelf(origDocRef);
                    }
                }
            }

            // XDocument.Save with a path overwrites an existing file.
            doc.Save(exportPath);
        }
        /// <summary>
        /// Maps all the input objects onto a new InvoiceDescriptor in a fixed order: header and
        /// references, seller, tax representative, buyer, delivery, payment means, payee, lines,
        /// charges and allowances, advance payments, the VAT breakdown, totals, payment terms and
        /// finally the electronic addresses. Unknown VAT categories and unknown charge types throw
        /// InvalidOperationException and stop the whole build.
        /// </summary>
        public s2industries.ZUGFeRD.InvoiceDescriptor ExportDataDescriptor()
        {
            // Starting from an empty object keeps totals and VAT groups from a previous call out
            // of this invoice.
            _exportInvoiceData = new ExportInvoiceData();

            // The currency text may carry the code in parentheses, for example "Euro (EUR)" gives
            // "EUR". The enum parse ignores case, and any text that is not a known code falls back
            // to EUR.
            if (!Enum.TryParse(GetCurrencyCodeFromString(_invoiceData.VATAccountingCurrencyCode), true, out s2industries.ZUGFeRD.CurrencyCodes currencyCode))
            {
                currencyCode = s2industries.ZUGFeRD.CurrencyCodes.EUR;
            }

            // Rechnungserstellung
            // Without an invoice date the current time is used, and a blank purpose becomes null.
            var descriptor = s2industries.ZUGFeRD.InvoiceDescriptor.CreateInvoice(_invoiceData.InvoiceNumber, _invoiceData.InvoiceDate ?? DateTime.Now, currencyCode, string.IsNullOrWhiteSpace(_invoiceData.PurposeOfUse) ? null : _invoiceData.PurposeOfUse);

            // The cast passes the numeric value of the local enum straight to the library enum, so
            // both enums must use the same numbers for the same invoice type.
            descriptor.Type = (s2industries.ZUGFeRD.InvoiceType)_invoiceData.InvoiceTypeCode;                                                         // Rechnungsart (Invoice type code) BT-3
            // The name of the local enum member becomes the document name; a value with no named
            // member gives null.
            descriptor.Name = Enum.GetName(typeof(InvoiceTypeCode), _invoiceData.InvoiceTypeCode);                                          // Bezeichnung der Rechnungsart (Name of the invoice type code)
            // The business process is set the same way for every invoice, whatever the profile.
            descriptor.BusinessProcess = "urn:fdc:peppol.eu:2017:poacc:billing:01:1.0";               // zum Profil "PEPPOL" muss also der Geschäftsprozess gesetzt werden: https://docs.peppol.eu/poacc/billing/3.0/rules/ubl-peppol/BUSINESS-PROCESS/

            // A purchase order number is written both as the order reference and as a free-text
            // note.
            if (!string.IsNullOrWhiteSpace(_invoiceData.PurchaseOrderReference))  // Bestellnummer des Käufers (Purchase order number) BT-13
            {
                descriptor.OrderNo = _invoiceData.PurchaseOrderReference;
                descriptor.AddNote($"Rechnung gemäß Bestellung {_invoiceData.PurchaseOrderReference}");
            }

            // A Leitweg-ID takes priority over the buyer identifier as the buyer reference. The
            // buyer identifier and e-mail are used only when both are filled in.
            if (!string.IsNullOrWhiteSpace(_invoiceData.LeitwegID)) // Pflicht für xRechnung im Feld BT-10
            {
                descriptor.ReferenceOrderNo = _invoiceData.LeitwegID;
                descriptor.SetBuyerElectronicAddress(_invoiceData.LeitwegID, s2industries.ZUGFeRD.ElectronicAddressSchemeIdentifiers.LeitwegID);
            }
            else if (!string.IsNullOrWhiteSpace(_invoiceData.BuyerIdentifier) && !string.IsNullOrWhiteSpace(_invoiceData.BuyerContactEmailAddress))
            {
                // The buyer electronic address is set again near the end of this method, from the
                // Leitweg-ID or the buyer VAT ID.
                descriptor.ReferenceOrderNo = _invoiceData.BuyerIdentifier;                                                 // BT-10, BuyerReference element using the Buyer Reference ("BT-10")
                descriptor.SetBuyerElectronicAddress(_invoiceData.BuyerContactEmailAddress, s2industries.ZUGFeRD.ElectronicAddressSchemeIdentifiers.SMTP);                  // BT-49, ElectronicAddress element of the Buyer  using a UNTDID 1153 scheme identifier code ("International Code Designator" (ICD) - SMTP = Internet Email]
            }

            // Each optional reference below is set only when its text is not blank, so empty input
            // fields add no empty elements.
            if (!string.IsNullOrWhiteSpace(_invoiceData.ContractReference))  // Vertragsnummer (Contract reference) BT-12
            {
                descriptor.ContractReferencedDocument = new s2industries.ZUGFeRD.ContractReferencedDocument { ID = _invoiceData.ContractReference };
            }

            // The project reference is used for both the ID and the name of the project.
            if (!string.IsNullOrWhiteSpace(_invoiceData.ProjectReference))  // Projektnummer (Designation of concrete project) BT-11
            {
                descriptor.SpecifiedProcuringProject = new s2industries.ZUGFeRD.SpecifiedProcuringProject()
                {
                    ID = _invoiceData.ProjectReference,
                    Name = _invoiceData.ProjectReference
                };
            }

            // These two references are written into document objects that the descriptor already
            // holds, instead of assigning new ones.
            if (!string.IsNullOrWhiteSpace(_invoiceData.DespatchAdviceReference))
            {
                descriptor.DespatchAdviceReferencedDocument.ID = _invoiceData.DespatchAdviceReference;      // BT-16
            }
            if (!string.IsNullOrWhiteSpace(_invoiceData.SalesOrderReference))                                      // BT-14, Referenz auf den Lieferantenauftrag
            {
                descriptor.SellerOrderReferencedDocument.ID = _invoiceData.SalesOrderReference;
            }
            // Both referenced documents share one list and are told apart by their type code.
            // ExportXInvoice later looks for type code 50 in the UBL output.
            if (!string.IsNullOrWhiteSpace(_invoiceData.TenderOrLotReference))
            {
                descriptor.AdditionalReferencedDocuments.Add(new s2industries.ZUGFeRD.AdditionalReferencedDocument
                {
                    ID = _invoiceData.TenderOrLotReference,
                    TypeCode = s2industries.ZUGFeRD.AdditionalReferencedDocumentTypeCode.ReferenceNumberOfTheTenderOrLot // 50
                });
            }
            // An invoiced object identifier is added as a second entry in the same list as the
            // tender reference.
            if (!string.IsNullOrWhiteSpace(_invoiceData.InvoicedObjectIdentifier))
            {
                descriptor.AdditionalReferencedDocuments.Add(new s2industries.ZUGFeRD.AdditionalReferencedDocument
                {
                    ID = _invoiceData.InvoicedObjectIdentifier,
                    TypeCode = s2industries.ZUGFeRD.AdditionalReferencedDocumentTypeCode.IDOfTheInvoicedObject // 130
                });
            }

            // Verkäufer (Seller)
            // -----------------------------------
            descriptor.SetSeller(                                                                                                                   // BT-27, BT-35, BT-40, BT-29-1, BT-29, BT-30
                name: NullIfEmpty(_companyData.SellerName),
                postcode: NullIfEmpty(_companyData.SellerPostalCode),
                city: NullIfEmpty(_companyData.SellerCityName),
                street: _companyData.SellerStreetName + (!string.IsNullOrWhiteSpace(_companyData.SellerAdditionalStreetname) ? " " + _companyData.SellerAdditionalStreetname : ""),
                country: ParseCountryCode(_companyData.SellerCountryCode),
                id: NullIfEmpty(_invoiceData.SellerIdentifier),
                globalID: string.IsNullOrWhiteSpace(_invoiceData.SellerIdentifier) ? null : new s2industries.ZUGFeRD.GlobalID { ID = _invoiceData.SellerIdentifier, SchemeID = s2industries.ZUGFeRD.GlobalIDSchemeIdentifiers.SEPA },
                specifiedLegalOrganization: (string.IsNullOrWhiteSpace(_companyData.SellerTradingName) && string.IsNullOrWhiteSpace(_companyData.SellerCommercialRegistrationNumber)) ? null : new s2industries.ZUGFeRD.LegalOrganization
                {
                    ID = string.IsNullOrWhiteSpace(_companyData.SellerCommercialRegistrationNumber) ? null : new s2industries.ZUGFeRD.GlobalID { ID = _companyData.SellerCommercialRegistrationNumber, SchemeID = null },
                    TradingBusinessName = string.IsNullOrWhiteSpace(_companyData.SellerTradingName) ? null : _companyData.SellerTradingName
                },
                description: $"Geschäftsführer: {_companyData.SellerCEOName} | Registergericht: Amtsgericht {_companyData.SellerRegistrationOffice}, {_companyData.SellerCommercialRegistrationNumber} {(!string.IsNullOrWhiteSpace(_companyData.SellerBaseCapital) ? "| Stammkapital: " + _companyData.SellerBaseCapital + " EUR" : "")}",
                countrySubdivisionName: NullIfEmpty(_companyData.SellerCountrySubdivision),
                additionalStreetname: null);

            // The seller block above joins street and additional street into one street line, uses
            // SEPA as the scheme of the seller identifier, and creates the legal organization only
            // when a trading name or a register number exists. The same register details are
            // repeated here as a note, and the capital part is left out when no base capital is
            // given.
            descriptor.AddNote($"Gesellschaftsrechtliche Pflichtangaben: Geschäftsführer {_companyData.SellerCEOName}, Registergericht Amtsgericht {_companyData.SellerRegistrationOffice}, {_companyData.SellerCommercialRegistrationNumber} {(!string.IsNullOrWhiteSpace(_companyData.SellerBaseCapital) ? _companyData.SellerBaseCapital + " €" : "")}");

            // Contact fields are trimmed or turned into null; the second and fifth arguments are
            // always empty strings.
            descriptor.SetSellerContact(NullIfEmpty(_companyData.SellerContactPoint), "", NullIfEmpty(_companyData.SellerContactEmailAddress), NullIfEmpty(_companyData.SellerContactTelephoneNumber), "");   // BT-41, BT-42, BT-43, BT-44

            // The tax number is registered under scheme FC and the VAT ID under VA; either one may
            // be missing on its own.
            if (!string.IsNullOrWhiteSpace(_companyData.SellerTaxRegistrationIdentifier))
            {
                descriptor.AddSellerTaxRegistration(_companyData.SellerTaxRegistrationIdentifier, s2industries.ZUGFeRD.TaxRegistrationSchemeID.FC); // BT-32
            }
            if (!string.IsNullOrWhiteSpace(_companyData.SellerVATIdentifier))                                       // BT-31
            {
                descriptor.AddSellerTaxRegistration(_companyData.SellerVATIdentifier, s2industries.ZUGFeRD.TaxRegistrationSchemeID.VA);  // VA: USt-ID, FC: Steuernummer
            }
            // A tax representative is written only when both its name and its VAT ID are filled
            // in. Its two address lines are joined into one street line, and a blank country code
            // becomes DE through ParseCountryCode.
            if (!string.IsNullOrWhiteSpace(_companyData.SellerTaxRepresentativeName) && !string.IsNullOrWhiteSpace(_companyData.SellerTaxrepresentativeVATIdentifier))
            {
                descriptor.SellerTaxRepresentative = new s2industries.ZUGFeRD.Party
                {
                    Name = _companyData.SellerTaxRepresentativeName,
                    Street = _companyData.SellerTaxRepresentativeAddressLine1 + (!string.IsNullOrWhiteSpace(_companyData.SellerTaxRepresentativeAddressLine2) ? " " + _companyData.SellerTaxRepresentativeAddressLine2 : ""),
                    City = NullIfEmpty(_companyData.SellerTaxRepresentativeCity),
                    Postcode = NullIfEmpty(_companyData.SellerTaxRepresentativePostCode),
                    CountrySubdivisionName = NullIfEmpty(_companyData.SellerTaxRepresentativeCountrySubdivision),
                    Country = ParseCountryCode(_companyData.SellerTaxRepresentativeCountryCode),
                };

                if (!string.IsNullOrWhiteSpace(_companyData.SellerTaxrepresentativeVATIdentifier))
                {
                    descriptor.AddSellerTaxRepresentativeTaxRegistration(_companyData.SellerTaxrepresentativeVATIdentifier, s2industries.ZUGFeRD.TaxRegistrationSchemeID.VA);
                }
            }

            // Here a blank buyer street falls back to the alternative address, and a filled street
            // gets the additional street name appended. The buyer's legal organization always uses
            // the Leitweg-ID scheme and the Leitweg-ID value, and it takes the trading name or,
            // when that is blank, the buyer name.
            var buyerIdentifier = NullIfEmpty(_invoiceData.BuyerIdentifier);
            // The last two arguments are passed without the NullIfEmpty trimming used for the
            // other buyer fields, and the additional street name is passed separately even though
            // it may already be part of the street line.
            descriptor.SetBuyer(NullIfEmpty(_invoiceData.BuyerName),                                          // BT-44
                NullIfEmpty(_invoiceData.BuyerPostCode),                                          // BT-53
                NullIfEmpty(_invoiceData.BuyerCityName),                                              // BT-52
                string.IsNullOrWhiteSpace(_invoiceData.BuyerStreetName) ?
                 (string.IsNullOrWhiteSpace(_invoiceData.BuyerAlternativAdress) ? null : _invoiceData.BuyerAlternativAdress)
                 : _invoiceData.BuyerStreetName + (string.IsNullOrWhiteSpace(_invoiceData.BuyerAdditionalStreetName) ? "" : " " + _invoiceData.BuyerAdditionalStreetName), // BT-50
                ParseCountryCode(_invoiceData.BuyerCountryCode),                                               // BT-55
                buyerIdentifier,
                null,
                null,
                new s2industries.ZUGFeRD.LegalOrganization(
                s2industries.ZUGFeRD.GlobalIDSchemeIdentifiers.LeitwegID,
                _invoiceData.LeitwegID,                                             // BT-10
                string.IsNullOrWhiteSpace(_invoiceData.BuyerTradingName) ? _invoiceData.BuyerName : _invoiceData.BuyerTradingName),
                _invoiceData.BuyerCountrySubdivision,
                _invoiceData.BuyerAdditionalStreetName
            );

            // The buyer VAT ID is registered only when present; it is also used again as a
            // fallback electronic address at the end of this method.
            if (!string.IsNullOrWhiteSpace(_invoiceData.BuyerVATIdentifier))                  // Umsatzsteuer-ID des Käufers (Buyer VAT identifier) BT-48
            {
                descriptor.AddBuyerTaxRegistration(_invoiceData.BuyerVATIdentifier, s2industries.ZUGFeRD.TaxRegistrationSchemeID.VA);
            }

            // Unlike the seller contact, the buyer contact values are passed without trimming or
            // null conversion.
            descriptor.SetBuyerContact(_invoiceData.BuyerContactPoint, "", _invoiceData.BuyerContactEmailAddress, _invoiceData.BuyerContactTelephoneNumber, "");   // BT-57, BT-56, BT-58, BT-59

            // Optionales Leistungsdatum (Actual delivery date) BT-72
            descriptor.ActualDeliveryDate = _invoiceData.ActualDeliveryDate;

            // A delivery party is created only when both the first address line and the city are
            // given. Its country stays null when no code is given, whereas seller and buyer fall
            // back to DE.
            if (!string.IsNullOrWhiteSpace(_invoiceData.DeliverToAddressLine1) && !string.IsNullOrWhiteSpace(_invoiceData.DeliverToCityName))
            {
                descriptor.ShipTo = new s2industries.ZUGFeRD.Party
                {
                    Name = NullIfEmpty(_invoiceData.DeliverToPartyName),
                    ID = string.IsNullOrWhiteSpace(_invoiceData.DeliverToPartyIdentifier) ? null : new s2industries.ZUGFeRD.GlobalID { ID = _invoiceData.DeliverToPartyIdentifier, SchemeID = s2industries.ZUGFeRD.GlobalIDSchemeIdentifiers.SEPA },
                    Street = NullIfEmpty(_invoiceData.DeliverToAddressLine1),
                    AddressLine3 = NullIfEmpty(_invoiceData.DeliverToAddressLine2),
                    City = NullIfEmpty(_invoiceData.DeliverToCityName),
                    Postcode = NullIfEmpty(_invoiceData.DeliverToPostCode),
                    CountrySubdivisionName = NullIfEmpty(_invoiceData.DeliverToCountrySubdivision),
                    Country = string.IsNullOrWhiteSpace(_invoiceData.DeliverToCountryCode) ? null : ParseCountryCode(_invoiceData.DeliverToCountryCode)
                };
            }

            // The local enum is kept for the switch, and its numeric value is cast to the library
            // enum for the output. Both enums therefore must agree on their numbers.
            var paymentMeansTypeCode = _invoiceData.PaymentMeansTypeCode;
            var zugferdPaymentMeansTypeCode = (s2industries.ZUGFeRD.PaymentMeansTypeCodes)_invoiceData.PaymentMeansTypeCode;
            // Every case sets the payment means. Credit transfer and direct debit also add bank
            // details, and any value not listed gets an empty description.
            switch (paymentMeansTypeCode)  // Vorerst keine Gutschriften berücksichtigt.
            {
                // Fall 1: Klassische Überweisung
                case PaymentMeansTypeCode.Überweisung:
                case PaymentMeansTypeCode.Bankkonto:
                case PaymentMeansTypeCode.SEPA_Überweisung:                         // (58)                                   
                    // Description text here is only free text for the payment means; the type code
                    // is what identifies the payment method.
                    descriptor.SetPaymentMeans(zugferdPaymentMeansTypeCode, "Zahlung per Überweisung");

                    // The seller's account is added only when an IBAN is given; BIC and account
                    // name are passed as they are, even when blank.
                    if (!string.IsNullOrWhiteSpace(_companyData.PaymentAccountIdentifier))
                    {
                        descriptor.CreditorBankAccounts.Add(new s2industries.ZUGFeRD.BankAccount()
                        {
                            IBAN = _companyData.PaymentAccountIdentifier,       // BT-84 IBAN
                            BIC = _companyData.PaymentServiceProviderIdentifier, // BT-86 BIC (optional)
                            Name = _companyData.PaymentAccountName
                        });
                    }

                    break;

                case PaymentMeansTypeCode.Belastungsbuchung:
                case PaymentMeansTypeCode.Lastschrift:
                case PaymentMeansTypeCode.SEPA_direct_debit:
                    // The creditor identifier and the mandate reference are trimmed, or become
                    // null when blank.
                    descriptor.SetPaymentMeans(zugferdPaymentMeansTypeCode, "Zahlung per Lastschrift", NullIfEmpty(_companyData.CreditorIdentifier), NullIfEmpty(_invoiceData.MandateReference));
                    // A billing period is set when at least one of its dates exists, so it may
                    // have only a start or only an end.
                    if (_invoiceData.InvoicingPeriodStartDate != null || _invoiceData.InvoicingPeriodEndDate != null)
                    {
                        descriptor.SetBillingPeriod(_invoiceData.InvoicingPeriodStartDate, _invoiceData.InvoicingPeriodEndDate);
                    }

                    // For direct debit the account to be charged belongs to the buyer, so the IBAN
                    // comes from the invoice data and not from the company data.
                    if (!string.IsNullOrWhiteSpace(_invoiceData.PaymentAccountIdentifier))
                    {
                        descriptor.DebitorBankAccounts.Add(new s2industries.ZUGFeRD.BankAccount()
                        {
                            IBAN = _invoiceData.PaymentAccountIdentifier,
                        });
                    }
                    break;
                // Cash, cheque and card payments carry a description only and no bank account.
                case PaymentMeansTypeCode.Barzahlung:
                    descriptor.SetPaymentMeans(zugferdPaymentMeansTypeCode, "Barzahlung");
                    break;
                case PaymentMeansTypeCode.Scheck:
                    descriptor.SetPaymentMeans(zugferdPaymentMeansTypeCode, "Zahlung per Scheck");
                    break;
                case PaymentMeansTypeCode.Kartenzahlung:
                    descriptor.SetPaymentMeans(zugferdPaymentMeansTypeCode, "Zahlung per Kredit-/Debitkarte");
                    break;
                default:
                    descriptor.SetPaymentMeans(zugferdPaymentMeansTypeCode, "");
                    break;
            }

            // Wenn Empfangseinrichtung (Payee) angegeben wurde
            if (!string.IsNullOrWhiteSpace(_companyData.PayeeName))
                descriptor.Payee = new s2industries.ZUGFeRD.Party()
                {
                    Name = _companyData.PayeeName,
                    ID = string.IsNullOrWhiteSpace(_companyData.PayeeIdentifier) ? null : new s2industries.ZUGFeRD.GlobalID { ID = _companyData.PayeeIdentifier, SchemeID = s2industries.ZUGFeRD.GlobalIDSchemeIdentifiers.SEPA },
                    SpecifiedLegalOrganization = string.IsNullOrWhiteSpace(_companyData.PayeeLegalRegistrationIdentifier) ? null : new s2industries.ZUGFeRD.LegalOrganization
                    {
                        ID = new s2industries.ZUGFeRD.GlobalID { ID = _companyData.PayeeLegalRegistrationIdentifier },
                    },
                    Country = ParseCountryCode(_companyData.SellerCountryCode),
                };


            // Rechnungszeilen (Invoice lines)
            // BT-126 (Line identifier), BT-129 (Quantity), BT-130 (Unit of measure code), BT-131 (Line extension amount), BT-146 (Item net price)
            foreach (var item in _invoiceLineItems.LineItems)
            {
                // Lines without a position number are skipped completely and add nothing to the
                // line total or to the VAT groups.
                if (string.IsNullOrWhiteSpace(item.PosNumber))
                    continue;

                // Throws for an unknown category before the line is added, so a single bad line
                // stops the whole export.
                var categoryCode = GetTaxCategoryCode(item.VATCategoryCode);

                // The unit price is passed as both the net and the gross price with a price base
                // quantity of 1. A unit the mapper cannot match falls back to C62.
                descriptor.AddTradeLineItem(
                    item.PosNumber,
                    item.ArticleName,
                    item.UnitPrice,
                    UnitMapper.GetQuantityCode(item.Unit, s2industries.ZUGFeRD.QuantityCodes.C62),
                    item.ArticleDescription,
                    1m,
                    item.UnitPrice,
                    item.Quantity,
                    item.LineTotal,
                    s2industries.ZUGFeRD.TaxTypes.VAT,
                    categoryCode,
                    item.VATRate
                );

                // Each line adds to the VAT group for its category and rate. The basis and tax are
                // rounded per line to two places, with halves rounded away from zero (12.345
                // becomes 12.35).
                var entry = _exportInvoiceData.GetOrCreateVATSummary(item.VATCategoryCode, item.VATRate);
                entry.BasisAmount += Math.Round(item.LineTotal, 2, MidpointRounding.AwayFromZero);
                entry.TaxAmount += Math.Round(item.VATAmount, 2, MidpointRounding.AwayFromZero);
                entry.AddReasonText(item.VATReasonText);
                // The line total is summed unrounded; it is rounded only once, when the tax basis
                // is worked out further down.
                _exportInvoiceData.LineTotalAmount += item.LineTotal;
            }

            // Charges and allowances are summed separately, because the totals report them as two
            // separate amounts.
            var chargeTotalAmount = 0.0M;
            var allowanceTotalAmount = 0.0M;

            foreach (var charge in _additionalChargesData.AdditionalCharges)
            {
                var categoryCode = GetTaxCategoryCode(charge.ChargeVATCategoryCode);
                // Amount and tax are rounded per charge. For example, 10.005 at 19 % gives an
                // amount of 10.01 and a tax of 10.005 × 19 / 100 = 1.90095, which becomes 1.90.
                var amount = Math.Round(charge.ChargeAmount, 2, MidpointRounding.AwayFromZero);
                var taxAmount = Math.Round(charge.ChargeAmount * charge.ChargeVAT / 100m, 2, MidpointRounding.AwayFromZero);
                var vatSummary = _exportInvoiceData.GetOrCreateVATSummary(charge.ChargeVATCategoryCode, charge.ChargeVAT);
                vatSummary.AddReasonText(charge.ChargeVATReasonText);

                // A charge type is matched without regard to case. A surcharge ("Zuschlag") adds
                // to its VAT group and a discount ("Nachlass") subtracts from it, so a group can
                // become negative.
                if (charge.ChargeType.Equals("Zuschlag", StringComparison.OrdinalIgnoreCase))
                {
                    vatSummary.BasisAmount += amount;
                    vatSummary.TaxAmount += taxAmount;
                    chargeTotalAmount += charge.ChargeAmount;
                    descriptor.AddTradeCharge(
                        charge.ChargeBasePrice,
                        currencyCode,
                        charge.ChargeAmount,
                        charge.ChargePercentage,
                        charge.ChargeReason,
                        s2industries.ZUGFeRD.TaxTypes.VAT,
                        categoryCode,
                        charge.ChargeVAT,
                        GetChargeReasonCode(charge.ReasonCode));
                }
                else if (charge.ChargeType.Equals("Nachlass", StringComparison.OrdinalIgnoreCase))
                {
                    // The allowance is subtracted from the same VAT group that a surcharge at this
                    // category and rate would increase.
                    vatSummary.BasisAmount -= amount;
                    vatSummary.TaxAmount -= taxAmount;
                    allowanceTotalAmount += charge.ChargeAmount;
                    descriptor.AddTradeAllowance(
                        charge.ChargeBasePrice,
                        currencyCode,
                        charge.ChargeAmount,
                        charge.ChargePercentage,
                        charge.ChargeReason,
                        s2industries.ZUGFeRD.TaxTypes.VAT,
                        categoryCode,
                        charge.ChargeVAT,
                        GetAllowanceReasonCode(charge.ReasonCode));
                }
                else
                {
                    // Any other type stops the build, including a blank one.
                    throw new InvalidOperationException($"Unbekannter Zuschlags-/Nachlasstyp: '{charge.ChargeType}'.");
                }
            }

            // Both sums are stored unrounded, like the line total.
            _exportInvoiceData.ChargeTotalAmount = chargeTotalAmount;
            _exportInvoiceData.AllowanceTotalAmount = allowanceTotalAmount;

            // Advance payments add no lines and no tax groups. They only lower the amount due and
            // are listed as notes.
            foreach (var advancedPayment in _advancedPaymentData.AdvancedPayments)
            {
                // Entries without an amount are skipped and add nothing to the advance total.
                if (!advancedPayment.PaymentAmount.HasValue)
                    continue;

                var paymentAmount = advancedPayment.PaymentAmount.Value;

                // Optionales AE wird netto für Netto und brutto für Brutto vom endbetrag abgezogen.
                // Steuersatz des Abschlags wird trotzdem genutzt, um USt zu berechnen.
                var taxAmount = Math.Round(paymentAmount * advancedPayment.VATRate / 100m, 2, MidpointRounding.AwayFromZero);
                // The amount is treated as net and turned into gross with the entry's own VAT
                // rate: 100.00 at 19 % gives a tax of 19.00 and a gross of 119.00, and the gross
                // is what is deducted.
                var grossAmount = Math.Round(paymentAmount + taxAmount, 2, MidpointRounding.AwayFromZero);
                _exportInvoiceData.TotalAdvancedPaymentAmount += grossAmount;

                // The amounts in the note use the current culture's decimal separator, while the
                // currency in the text is always EUR.
                var advancedPaymentNote = $"Abzüglich Abschlagsrechnung {advancedPayment.Name}: {paymentAmount:0.00} EUR Netto + {taxAmount:0.00} EUR USt {advancedPayment.VATRate:0.##} % = {grossAmount:0.00} EUR Brutto.";
                if (!string.IsNullOrWhiteSpace(advancedPayment.VATReasonText))
                {
                    advancedPaymentNote += " Steuergrund: " + advancedPayment.VATReasonText.Trim() + ".";
                }
                // Each advance payment gets its own note with subject code AAB.
                descriptor.AddNote(advancedPaymentNote, s2industries.ZUGFeRD.SubjectCodes.AAB);
            }

            // Sorting by category and then by rate keeps the order of the tax breakdown the same
            // on every run, however the lines were entered.
            foreach (var vatGroup in _exportInvoiceData.VATSummary.OrderBy(x => x.Key.CategoryCode).ThenBy(x => x.Key.Rate))
            {
                var key = vatGroup.Key;
                var summary = vatGroup.Value;
                // Only an empty group is left out. A group that discounts make negative is written
                // too, so the breakdown adds up to the tax total below.
                if (summary.BasisAmount == 0m && summary.TaxAmount == 0m)
                    continue;

                // The group sums are already built from rounded parts; rounding them again keeps
                // them at two places.
                decimal basisAmount = Math.Round(summary.BasisAmount, 2, MidpointRounding.AwayFromZero);
                decimal taxAmount = Math.Round(summary.TaxAmount, 2, MidpointRounding.AwayFromZero);
                string categoryReason = summary.GetReasonText();

                // Trade Tax aufrufen
                descriptor.AddApplicableTradeTax(
                    basisAmount: basisAmount,
                    percent: key.Rate,
                    taxAmount: taxAmount,
                    taxType: s2industries.ZUGFeRD.TaxTypes.VAT,
                    taxCategoryCode: GetTaxCategoryCode(key.CategoryCode),
                    lineTotalBasisAmount: null,
                    exemptionReasonCode: GetExemptionReasonCode(key.CategoryCode),
                    exemptionReason: NullIfEmpty(categoryReason),
                    allowanceChargeBasisAmount: null
                );
            }

            // The tax basis is the unrounded sum of lines plus charges minus allowances, rounded
            // once: 1000.004 + 50 − 20 gives 1030.00.
            var taxBasisAmount = Math.Round(_exportInvoiceData.LineTotalAmount + _exportInvoiceData.ChargeTotalAmount - _exportInvoiceData.AllowanceTotalAmount, 2, MidpointRounding.AwayFromZero);
            // The tax total adds up every VAT group, including any that the breakdown loop skipped
            // because they were zero.
            var taxTotalAmount = Math.Round(_exportInvoiceData.VATSummary.Values.Sum(x => x.TaxAmount), 2, MidpointRounding.AwayFromZero);
            // Grand total = tax basis + tax total; for 1030.00 and 195.70 that is 1225.70.
            var invoiceGrandTotalAmount = Math.Round(taxBasisAmount + taxTotalAmount, 2, MidpointRounding.AwayFromZero);

            // Null amounts are written back as zero into the shared misc object, so the caller
            // sees 0 after an export instead of null.
            if (_miscData.RoundAmount == null)
            {
                _miscData.RoundAmount = 0.00M;
            }

            if (_miscData.PrePaidAmount == null)
            {
                _miscData.PrePaidAmount = 0.00M;
            }

            // Amount due = grand total − prepaid − gross advance payments + rounding; for 1225.70,
            // 0 prepaid, 119.00 advance and 0 rounding that is 1106.70.
            _exportInvoiceData.DuePayableAmount = invoiceGrandTotalAmount - (_miscData.PrePaidAmount ?? 0M) - _exportInvoiceData.TotalAdvancedPaymentAmount + (_miscData.RoundAmount ?? 0M);
            _exportInvoiceData.GrandTotalAmount = invoiceGrandTotalAmount;

            // The reported prepaid amount adds the misc prepaid amount to the gross advance
            // payments, and the amount due is calculated again with the same formula as above.
            descriptor.SetTotals(
                lineTotalAmount: _exportInvoiceData.LineTotalAmount,
                chargeTotalAmount: _exportInvoiceData.ChargeTotalAmount,
                allowanceTotalAmount: _exportInvoiceData.AllowanceTotalAmount,
                taxBasisAmount: taxBasisAmount,
                taxTotalAmount: taxTotalAmount,
                grandTotalAmount: invoiceGrandTotalAmount,
                totalPrepaidAmount: (_miscData.PrePaidAmount ?? 0M) + _exportInvoiceData.TotalAdvancedPaymentAmount,
                duePayableAmount: invoiceGrandTotalAmount - (_miscData.PrePaidAmount ?? 0M) - _exportInvoiceData.TotalAdvancedPaymentAmount + (_miscData.RoundAmount ?? 0M),
                roundingAmount: _miscData.RoundAmount
                );

            // decimal.TryParse without a culture uses the current culture, so under a German
            // culture "2,5" gives 2.5; text that cannot be parsed gives 0, which turns the
            // discount off.
            if (!decimal.TryParse(_invoiceData.PaymentTermsPercent, out decimal skontoPercent))
            {
                skontoPercent = 0M;
            }

            // A missing or invalid number of days also gives 0 and turns the discount off.
            if (!int.TryParse(_invoiceData.PaymentTermsDays, out int skontoDays))
            {
                skontoDays = 0;
            }



            // Zahlungsbedingungen als Text, optional mit Skonto-Platzhalter (#SKONTO#TAGE=..#PROZENT=..#)
            var paymentText = _invoiceData.PaymentTerms;
            // Without payment terms text, a due-date sentence is built from the end date of the
            // invoice period in dd.MM.yyyy form.
            if (string.IsNullOrWhiteSpace(paymentText))
            {
                paymentText = $"Zahlbar bis {_invoiceData.InvoicePeriodEndDate:dd.MM.yyyy}";
            }

            // The discount placeholder is appended only when both days and percent are positive.
            // For 10 days at 2 % it reads #SKONTO#TAGE=10#PROZENT=2.00#, framed by line breaks.
            if (skontoDays > 0 && skontoPercent > 0M)
            {
                // The invariant culture always writes the percent with a point, whatever the
                // current culture is.
                string percentString = skontoPercent.ToString("0.00", CultureInfo.InvariantCulture);
                paymentText += $"\n#SKONTO#TAGE={skontoDays}#PROZENT={percentString}#\n";
            }

            // The same end date of the invoice period is given as the due date of the payment
            // terms.
            descriptor.AddTradePaymentTerms(paymentText, dueDate: _invoiceData.InvoicePeriodEndDate);

            // The seller's electronic address is taken from the VAT ID with scheme VAT and is set
            // only when that ID exists.
            if (!string.IsNullOrWhiteSpace(_companyData.SellerVATIdentifier))
            {
                descriptor.SetSellerElectronicAddress(_companyData.SellerVATIdentifier, s2industries.ZUGFeRD.ElectronicAddressSchemeIdentifiers.VAT);
            }
            // The buyer address is set again here: the Leitweg-ID when present, otherwise the
            // buyer VAT ID. When neither exists, nothing is set at this point and only the earlier
            // e-mail branch may have supplied an address.
            if (!string.IsNullOrWhiteSpace(_invoiceData.LeitwegID))
            {
                descriptor.SetBuyerElectronicAddress(_invoiceData.LeitwegID, s2industries.ZUGFeRD.ElectronicAddressSchemeIdentifiers.LeitwegID);
            }
            else if (!string.IsNullOrWhiteSpace(_invoiceData.BuyerVATIdentifier))
            {
                descriptor.SetBuyerElectronicAddress(_invoiceData.BuyerVATIdentifier, s2industries.ZUGFeRD.ElectronicAddressSchemeIdentifiers.VAT);
            }




            // The descriptor is returned without being saved; the caller picks the profile and
            // syntax when saving.
            return descriptor;
        }
        /// <summary>
        /// Looks up the code text in the shared charge reason table and casts the stored number to
        /// the library enum; a blank or unknown code gives ZZZ.
        /// </summary>
        private s2industries.ZUGFeRD.ChargeReasonCodes GetChargeReasonCode(string code)
        {
            // Without the IsNullOrEmpty check, a null key would make the dictionary lookup throw.
            int? mappedCode = !string.IsNullOrEmpty(code) && GarriNia.UI.GeneralData.ChargesReasonCodes.TryGetValue(code, out int chargeValue) ? chargeValue : null;
            return mappedCode.HasValue ? (s2industries.ZUGFeRD.ChargeReasonCodes)mappedCode.Value : s2industries.ZUGFeRD.ChargeReasonCodes.ZZZ;
        }

        /// <summary>
        /// Same lookup as for charges but with the allowance table; a blank or unknown code gives
        /// AAA.
        /// </summary>
        private s2industries.ZUGFeRD.AllowanceReasonCodes GetAllowanceReasonCode(string code)
        {
            int? mappedCode = !string.IsNullOrEmpty(code) && GarriNia.UI.GeneralData.AllowanceReasonCodes.TryGetValue(code, out int allowanceValue) ? allowanceValue : null;
            return mappedCode.HasValue ? (s2industries.ZUGFeRD.AllowanceReasonCodes)mappedCode.Value : s2industries.ZUGFeRD.AllowanceReasonCodes.AAA;
        }
        /// <summary>
        /// Accepts either a bare code such as "de" or display text with the code in parentheses.
        /// Blank or unparseable input gives DE.
        /// </summary>
        private s2industries.ZUGFeRD.CountryCodes ParseCountryCode(string countryCodeString)
        {
            if (string.IsNullOrWhiteSpace(countryCodeString))
            {
                return s2industries.ZUGFeRD.CountryCodes.DE;
            }

            // Adding 1 turns a missing parenthesis (index −1) into 0, which fails the check below
            // and leaves the whole string in use. For "Germany (DE)", '(' is at 8 and ')' is at
            // 11, so the code starts at 9, has length 2 and is "DE".
            int lastOpenParen = countryCodeString.LastIndexOf('(') + 1;
            int lastCloseParen = countryCodeString.LastIndexOf(')');

            if (lastOpenParen > 0 && lastCloseParen > lastOpenParen)
            {
                int codeLength = lastCloseParen - lastOpenParen;
                countryCodeString = countryCodeString.Substring(lastOpenParen, codeLength);
            }

            // The text is trimmed and uppercased because this parse is case-sensitive.
            if (Enum.TryParse(countryCodeString.Trim().ToUpper(), out s2industries.ZUGFeRD.CountryCodes parsedCountryCode))
            {
                return parsedCountryCode;
            }

            return s2industries.ZUGFeRD.CountryCodes.DE;
        }

        /// <summary>
        /// Takes the text between the last pair of parentheses, untrimmed. Blank input or input
        /// without a usable pair gives "EUR".
        /// </summary>
        private string GetCurrencyCodeFromString(string input)
        {
            if (string.IsNullOrWhiteSpace(input)) return "EUR";

            // Same index handling as in ParseCountryCode; empty parentheses "()" give closeParen
            // equal to openParen and fall back to "EUR".
            int openParen = input.LastIndexOf('(') + 1;
            int closeParen = input.LastIndexOf(')');

            if (openParen > 0 && closeParen > openParen)
            {
                int length = closeParen - openParen;
                return input.Substring(openParen, length);
            }
            return "EUR";
        }

        /// <summary>
        /// Returns null for null, empty or whitespace-only text, and the trimmed text otherwise.
        /// </summary>
        private static string NullIfEmpty(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }
        /// <summary>
        /// Gives an exemption reason code only for AE, G, K and O, after trimming and uppercasing.
        /// Every other or blank category gives null.
        /// </summary>
        private static s2industries.ZUGFeRD.TaxExemptionReasonCodes? GetExemptionReasonCode(string categoryCode)
        {
            if (string.IsNullOrWhiteSpace(categoryCode))
                return null;

            // K maps to the intra-community reason name, while the other three use their own
            // letter.
            var reasonCodeName = categoryCode.Trim().ToUpperInvariant() switch
            {
                "AE" => "VATEX_EU_AE",
                "G" => "VATEX_EU_G",
                "K" => "VATEX_EU_IC",
                "O" => "VATEX_EU_O",
                _ => null
            };

            if (reasonCodeName == null)
                return null;

            // When the library enum has no member with that name, the result is null instead of an
            // exception.
            if (Enum.TryParse<s2industries.ZUGFeRD.TaxExemptionReasonCodes>(reasonCodeName, true, out var result))
            {
                return result;
            }

            return null;
        }
        /// <summary>
        /// Parses the category name without regard to case. Null, blank or unknown text throws,
        /// which stops the calling descriptor build.
        /// </summary>
        private static s2industries.ZUGFeRD.TaxCategoryCodes GetTaxCategoryCode(string categoryCode)
        {
            if (Enum.TryParse<s2industries.ZUGFeRD.TaxCategoryCodes>(categoryCode, true, out var taxCategoryCode))
            {
                return taxCategoryCode;
            }

            throw new InvalidOperationException($"Unbekannte Umsatzsteuerkategorie: '{categoryCode}'.");
        }
    }
}
