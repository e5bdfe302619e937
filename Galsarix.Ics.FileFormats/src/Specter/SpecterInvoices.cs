namespace Galsarix.Ics.FileFormats.Specter
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    using JetBrains.Annotations;

    /// <summary>
    ///     Read the contents of a SpecterInvoices document
    /// </summary>
    /// <example>
    ///     <invoices>
    ///       <invoice>
    ///         <orgNo>999999999</orgNo>
    ///         <customerNo>1</customerNo>
    ///         <customerOrgNo>987654321</customerOrgNo>
    ///         <customerName>Hmm & Co AS</customerName>
    ///         <customerAddress1>Ok street 23</customerAddress1>
    ///         <customerAddress2>Attn.: John W. Doe</customerAddress2>
    ///         <customerZipCode>1234</customerZipCode>
    ///         <customerCity>Some city</customerCity>
    ///         <customerCountry>NO</customerCountry>
    ///         <customerEmail>john@doe.example</customerEmail>
    ///         <invoiceNo>353</invoiceNo>
    ///         <invoiceType>debet</invoiceType>
    ///         <invoiceDate>2014-10-10</invoiceDate>
    ///         <payDate>2014-10-23</payDate>
    ///         <currency>NOK</currency>
    ///         <sumexVat>8480.00</sumexVat>
    ///         <rounding>0.01</rounding>
    ///         <suminclVat>8482.00</suminclVat>
    ///         <sumVat>2120.00</sumVat>
    ///         <OCRNo>35300010002</OCRNo>
    ///         <items>
    ///           <invoiceLine>
    ///             <itemName>Some item</itemName>
    ///             <itemDescr>Some item description</itemDescr>
    ///             <Qty>10.00</Qty>
    ///             <unitPrice>800.00</unitPrice>
    ///             <discount>0.00</discount>
    ///             <amount>8000.00</amount>
    ///             <vatType>0.25</vatType>
    ///             <vatAmount>2000.00</vatAmount>
    ///             <AmountInclVAT>10000.00</AmountInclVAT>
    ///           </invoiceLine>
    ///           <invoiceLine>
    ///             <itemName>Other item</itemName>
    ///             <itemDescr>Some other item</itemDescr>
    ///             <Qty>6.00</Qty>
    ///             <unitPrice>80.00</unitPrice>
    ///             <discount>0.00</discount>
    ///             <amount>480.00</amount>
    ///             <vatType>0.25</vatType>
    ///             <vatAmount>120.00</vatAmount>
    ///             <AmountInclVAT>600.00</AmountInclVAT>
    ///           </invoiceLine>
    ///         </items>
    ///       </invoice>
    ///       <invoice>
    ///         <orgNo>999999999</orgNo>
    ///         <customerNo>2</customerNo>
    ///         <customerOrgNo>2147483647</customerOrgNo>
    ///         <customerName>No Such Company AS</customerName>
    ///         <customerAddress1>World Boulevard 666</customerAddress1>
    ///         <customerAddress2>Att.: Jane D. Doe</customerAddress2>
    ///         <customerZipCode>9999</customerZipCode>
    ///         <customerCity>Many times</customerCity>
    ///         <customerCountry>NO</customerCountry>
    ///         <customerEmail>jane@doe.example</customerEmail>
    ///         <invoiceNo>3244</invoiceNo>
    ///         <invoiceType>debet</invoiceType>
    ///         <invoiceDate>2014-10-10</invoiceDate>
    ///         <payDate>2014-10-23</payDate>
    ///         <currency>NOK</currency>
    ///         <sumexVat>8179.40</sumexVat>
    ///         <rounding>-0.01</rounding>
    ///         <suminclVat>8177.40</suminclVat>
    ///         <sumVat>2044.85</sumVat>
    ///         <OCRNo>32440020002</OCRNo>
    ///         <items>
    ///           <invoiceLine>
    ///             <itemName>Some thing</itemName>
    ///             <itemDescr>Other stuff</itemDescr>
    ///             <Qty>12.00</Qty>
    ///             <unitPrice>792.00</unitPrice>
    ///             <discount>0.00</discount>
    ///             <amount>7704.00</amount>
    ///             <vatType>0.25</vatType>
    ///             <vatAmount>1926.00</vatAmount>
    ///             <AmountInclVAT>9630.00</AmountInclVAT>
    ///           </invoiceLine>
    ///           <invoiceLine>
    ///             <itemName>Odd stuff</itemName>
    ///             <itemDescr>Another stuff</itemDescr>
    ///             <Qty>36.00</Qty>
    ///             <unitPrice>13.85</unitPrice>
    ///             <discount>0.00</discount>
    ///             <amount>498.60</amount>
    ///             <vatType>0.25</vatType>
    ///             <vatAmount>118.85</vatAmount>
    ///             <AmountInclVAT>617.40</AmountInclVAT>
    ///           </invoiceLine>
    ///         </items>
    ///       </invoice>
    ///     </invoices>
    /// </example>
    [UsedImplicitly]
    [XmlRoot(ElementName = "invoices")] 
    public class SpecterInvoices
    {
        /// <summary>
        /// Gets or sets InvoiceList.
        /// </summary>
        [XmlElement(ElementName = "invoice")] 
        public List<SpecterInvoice> InvoiceList { get; set; }
    }
}
