namespace Galsarix.Ics.Client.Api {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.7.3081.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:LoginIntf")]
    public partial class TAuthObj {
        
        private string userNameField;
        
        private string passWordField;
        
        private TUserRights rightsField;
        
        private string authField;
        
        private bool accessAllField;
        
        private System.DateTime loginStampField;
        
        private string dSNameField;
        
        private string dSConStringField;
        
        private string userIdField;
        
        private string userInitField;
        
        public string UserName {
            get {
                return this.userNameField;
            }
            set {
                this.userNameField = value;
            }
        }
        
        public string PassWord {
            get {
                return this.passWordField;
            }
            set {
                this.passWordField = value;
            }
        }
        
        public TUserRights Rights {
            get {
                return this.rightsField;
            }
            set {
                this.rightsField = value;
            }
        }
        
        public string Auth {
            get {
                return this.authField;
            }
            set {
                this.authField = value;
            }
        }
        
        public bool AccessAll {
            get {
                return this.accessAllField;
            }
            set {
                this.accessAllField = value;
            }
        }
        
        public System.DateTime LoginStamp {
            get {
                return this.loginStampField;
            }
            set {
                this.loginStampField = value;
            }
        }
        
        public string DSName {
            get {
                return this.dSNameField;
            }
            set {
                this.dSNameField = value;
            }
        }
        
        public string DSConString {
            get {
                return this.dSConStringField;
            }
            set {
                this.dSConStringField = value;
            }
        }
        
        public string UserId {
            get {
                return this.userIdField;
            }
            set {
                this.userIdField = value;
            }
        }
        
        public string UserInit {
            get {
                return this.userInitField;
            }
            set {
                this.userInitField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.7.3081.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:LoginIntf")]
    public partial class TUserRights {
        
        private TRightsToken[] tokensField;
        
        public TRightsToken[] Tokens {
            get {
                return this.tokensField;
            }
            set {
                this.tokensField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.7.3081.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:LoginIntf")]
    public partial class TRightsToken {
        
        private string iIDField;
        
        private string methodNameField;
        
        private bool canWriteField;
        
        private bool canReadField;
        
        private bool canExecuteField;
        
        public string IID {
            get {
                return this.iIDField;
            }
            set {
                this.iIDField = value;
            }
        }
        
        public string MethodName {
            get {
                return this.methodNameField;
            }
            set {
                this.methodNameField = value;
            }
        }
        
        public bool CanWrite {
            get {
                return this.canWriteField;
            }
            set {
                this.canWriteField = value;
            }
        }
        
        public bool CanRead {
            get {
                return this.canReadField;
            }
            set {
                this.canReadField = value;
            }
        }
        
        public bool CanExecute {
            get {
                return this.canExecuteField;
            }
            set {
                this.canExecuteField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.7.3081.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:AWSBLRegnbet_v1")]
    public partial class TAWSROBLRegnbet_v1 {
        
        private int recnrField;
        
        private bool recnrFieldSpecified;
        
        private int rkortnrField;
        
        private bool rkortnrFieldSpecified;
        
        private System.DateTime datoField;
        
        private bool datoFieldSpecified;
        
        private string doc_idField;
        
        private string useridField;
        
        private string userinitField;
        
        private int amountField;
        
        private bool amountFieldSpecified;
        
        private string paycodeField;
        
        private System.DateTime paydateField;
        
        private bool paydateFieldSpecified;
        
        private string makulertField;
        
        private System.DateTime makdatoField;
        
        private bool makdatoFieldSpecified;
        
        private string makidField;
        
        private string makinitField;
        
        private int girobetrefField;
        
        private bool girobetrefFieldSpecified;
        
        private System.DateTime paytimeField;
        
        private bool paytimeFieldSpecified;
        
        private int countField;
        
        private bool countFieldSpecified;
        
        public int Recnr {
            get {
                return this.recnrField;
            }
            set {
                this.recnrField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool RecnrSpecified {
            get {
                return this.recnrFieldSpecified;
            }
            set {
                this.recnrFieldSpecified = value;
            }
        }
        
        public int Rkortnr {
            get {
                return this.rkortnrField;
            }
            set {
                this.rkortnrField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool RkortnrSpecified {
            get {
                return this.rkortnrFieldSpecified;
            }
            set {
                this.rkortnrFieldSpecified = value;
            }
        }
        
        public System.DateTime Dato {
            get {
                return this.datoField;
            }
            set {
                this.datoField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool DatoSpecified {
            get {
                return this.datoFieldSpecified;
            }
            set {
                this.datoFieldSpecified = value;
            }
        }
        
        public string Doc_id {
            get {
                return this.doc_idField;
            }
            set {
                this.doc_idField = value;
            }
        }
        
        public string Userid {
            get {
                return this.useridField;
            }
            set {
                this.useridField = value;
            }
        }
        
        public string Userinit {
            get {
                return this.userinitField;
            }
            set {
                this.userinitField = value;
            }
        }
        
        public int Amount {
            get {
                return this.amountField;
            }
            set {
                this.amountField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool AmountSpecified {
            get {
                return this.amountFieldSpecified;
            }
            set {
                this.amountFieldSpecified = value;
            }
        }
        
        public string Paycode {
            get {
                return this.paycodeField;
            }
            set {
                this.paycodeField = value;
            }
        }
        
        public System.DateTime Paydate {
            get {
                return this.paydateField;
            }
            set {
                this.paydateField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool PaydateSpecified {
            get {
                return this.paydateFieldSpecified;
            }
            set {
                this.paydateFieldSpecified = value;
            }
        }
        
        public string Makulert {
            get {
                return this.makulertField;
            }
            set {
                this.makulertField = value;
            }
        }
        
        public System.DateTime Makdato {
            get {
                return this.makdatoField;
            }
            set {
                this.makdatoField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool MakdatoSpecified {
            get {
                return this.makdatoFieldSpecified;
            }
            set {
                this.makdatoFieldSpecified = value;
            }
        }
        
        public string Makid {
            get {
                return this.makidField;
            }
            set {
                this.makidField = value;
            }
        }
        
        public string Makinit {
            get {
                return this.makinitField;
            }
            set {
                this.makinitField = value;
            }
        }
        
        public int Girobetref {
            get {
                return this.girobetrefField;
            }
            set {
                this.girobetrefField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool GirobetrefSpecified {
            get {
                return this.girobetrefFieldSpecified;
            }
            set {
                this.girobetrefFieldSpecified = value;
            }
        }
        
        public System.DateTime Paytime {
            get {
                return this.paytimeField;
            }
            set {
                this.paytimeField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool PaytimeSpecified {
            get {
                return this.paytimeFieldSpecified;
            }
            set {
                this.paytimeFieldSpecified = value;
            }
        }
        
        public int Count {
            get {
                return this.countField;
            }
            set {
                this.countField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool CountSpecified {
            get {
                return this.countFieldSpecified;
            }
            set {
                this.countFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.7.3081.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:AWSBLPatient_v1")]
    public partial class TAWSROBLPatient_v1 {
        
        private string personIDField;
        
        private string lastNameFirstNameField;
        
        private int primedIdField;
        
        private bool primedIdFieldSpecified;
        
        private string flegeField;
        
        private int idField;
        
        private bool idFieldSpecified;
        
        private string kjoennField;
        
        private string persnrField;
        
        private string statusField;
        
        private string ystatusField;
        
        private string adrField;
        
        private string postalcodeField;
        
        private string padrField;
        
        private string kommField;
        
        private string trkField;
        
        private string fylkeField;
        
        private string arbgiverField;
        
        private string arbgadrField;
        
        private string arbgpnrField;
        
        private string arbgpadrField;
        
        private string yrkeField;
        
        private string tlfhjField;
        
        private string tlfarbField;
        
        private string skolekField;
        
        private string astatusField;
        
        private int girosumField;
        
        private bool girosumFieldSpecified;
        
        private int fordsumField;
        
        private bool fordsumFieldSpecified;
        
        private string girodatoField;
        
        private string forddatoField;
        
        private string frikortField;
        
        private string medlnrField;
        
        private string prim_legeField;
        
        private string firstnameField;
        
        private string doc_idField;
        
        private string id_typeField;
        
        private System.DateTime hkdatoField;
        
        private bool hkdatoFieldSpecified;
        
        private System.DateTime asdatoField;
        
        private bool asdatoFieldSpecified;
        
        private string lastnameField;
        
        private string tlfmobField;
        
        private System.DateTime fdatoField;
        
        private bool fdatoFieldSpecified;
        
        private string fdato6Field;
        
        private System.DateTime regdatoField;
        
        private bool regdatoFieldSpecified;
        
        private string nationField;
        
        private string languageField;
        
        private string filemarkField;
        
        private string nameField;
        
        private string addrtypeField;
        
        private string patmemoField;
        
        private int refaddrnoField;
        
        private bool refaddrnoFieldSpecified;
        
        private string patheihtField;
        
        private string patwightField;
        
        private string extid1Field;
        
        private string extid2Field;
        
        private string owncodes1Field;
        
        private System.DateTime changedtsField;
        
        private bool changedtsFieldSpecified;
        
        private string land_codeField;
        
        private string foreignerField;
        
        private string smsflagField;
        
        private string identtypeField;
        
        private string identField;
        
        private string uniqueidField;
        
        private string public_id_h_numberField;
        
        private int countField;
        
        private bool countFieldSpecified;
        
        public string PersonID {
            get {
                return this.personIDField;
            }
            set {
                this.personIDField = value;
            }
        }
        
        public string LastNameFirstName {
            get {
                return this.lastNameFirstNameField;
            }
            set {
                this.lastNameFirstNameField = value;
            }
        }
        
        public int PrimedId {
            get {
                return this.primedIdField;
            }
            set {
                this.primedIdField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool PrimedIdSpecified {
            get {
                return this.primedIdFieldSpecified;
            }
            set {
                this.primedIdFieldSpecified = value;
            }
        }
        
        public string Flege {
            get {
                return this.flegeField;
            }
            set {
                this.flegeField = value;
            }
        }
        
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool IdSpecified {
            get {
                return this.idFieldSpecified;
            }
            set {
                this.idFieldSpecified = value;
            }
        }
        
        public string Kjoenn {
            get {
                return this.kjoennField;
            }
            set {
                this.kjoennField = value;
            }
        }
        
        public string Persnr {
            get {
                return this.persnrField;
            }
            set {
                this.persnrField = value;
            }
        }
        
        public string Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        public string Ystatus {
            get {
                return this.ystatusField;
            }
            set {
                this.ystatusField = value;
            }
        }
        
        public string Adr {
            get {
                return this.adrField;
            }
            set {
                this.adrField = value;
            }
        }
        
        public string Postalcode {
            get {
                return this.postalcodeField;
            }
            set {
                this.postalcodeField = value;
            }
        }
        
        public string Padr {
            get {
                return this.padrField;
            }
            set {
                this.padrField = value;
            }
        }
        
        public string Komm {
            get {
                return this.kommField;
            }
            set {
                this.kommField = value;
            }
        }
        
        public string Trk {
            get {
                return this.trkField;
            }
            set {
                this.trkField = value;
            }
        }
        
        public string Fylke {
            get {
                return this.fylkeField;
            }
            set {
                this.fylkeField = value;
            }
        }
        
        public string Arbgiver {
            get {
                return this.arbgiverField;
            }
            set {
                this.arbgiverField = value;
            }
        }
        
        public string Arbgadr {
            get {
                return this.arbgadrField;
            }
            set {
                this.arbgadrField = value;
            }
        }
        
        public string Arbgpnr {
            get {
                return this.arbgpnrField;
            }
            set {
                this.arbgpnrField = value;
            }
        }
        
        public string Arbgpadr {
            get {
                return this.arbgpadrField;
            }
            set {
                this.arbgpadrField = value;
            }
        }
        
        public string Yrke {
            get {
                return this.yrkeField;
            }
            set {
                this.yrkeField = value;
            }
        }
        
        public string Tlfhj {
            get {
                return this.tlfhjField;
            }
            set {
                this.tlfhjField = value;
            }
        }
        
        public string Tlfarb {
            get {
                return this.tlfarbField;
            }
            set {
                this.tlfarbField = value;
            }
        }
        
        public string Skolek {
            get {
                return this.skolekField;
            }
            set {
                this.skolekField = value;
            }
        }
        
        public string Astatus {
            get {
                return this.astatusField;
            }
            set {
                this.astatusField = value;
            }
        }
        
        public int Girosum {
            get {
                return this.girosumField;
            }
            set {
                this.girosumField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool GirosumSpecified {
            get {
                return this.girosumFieldSpecified;
            }
            set {
                this.girosumFieldSpecified = value;
            }
        }
        
        public int Fordsum {
            get {
                return this.fordsumField;
            }
            set {
                this.fordsumField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool FordsumSpecified {
            get {
                return this.fordsumFieldSpecified;
            }
            set {
                this.fordsumFieldSpecified = value;
            }
        }
        
        public string Girodato {
            get {
                return this.girodatoField;
            }
            set {
                this.girodatoField = value;
            }
        }
        
        public string Forddato {
            get {
                return this.forddatoField;
            }
            set {
                this.forddatoField = value;
            }
        }
        
        public string Frikort {
            get {
                return this.frikortField;
            }
            set {
                this.frikortField = value;
            }
        }
        
        public string Medlnr {
            get {
                return this.medlnrField;
            }
            set {
                this.medlnrField = value;
            }
        }
        
        public string Prim_lege {
            get {
                return this.prim_legeField;
            }
            set {
                this.prim_legeField = value;
            }
        }
        
        public string Firstname {
            get {
                return this.firstnameField;
            }
            set {
                this.firstnameField = value;
            }
        }
        
        public string Doc_id {
            get {
                return this.doc_idField;
            }
            set {
                this.doc_idField = value;
            }
        }
        
        public string Id_type {
            get {
                return this.id_typeField;
            }
            set {
                this.id_typeField = value;
            }
        }
        
        public System.DateTime Hkdato {
            get {
                return this.hkdatoField;
            }
            set {
                this.hkdatoField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool HkdatoSpecified {
            get {
                return this.hkdatoFieldSpecified;
            }
            set {
                this.hkdatoFieldSpecified = value;
            }
        }
        
        public System.DateTime Asdato {
            get {
                return this.asdatoField;
            }
            set {
                this.asdatoField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool AsdatoSpecified {
            get {
                return this.asdatoFieldSpecified;
            }
            set {
                this.asdatoFieldSpecified = value;
            }
        }
        
        public string Lastname {
            get {
                return this.lastnameField;
            }
            set {
                this.lastnameField = value;
            }
        }
        
        public string Tlfmob {
            get {
                return this.tlfmobField;
            }
            set {
                this.tlfmobField = value;
            }
        }
        
        public System.DateTime Fdato {
            get {
                return this.fdatoField;
            }
            set {
                this.fdatoField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool FdatoSpecified {
            get {
                return this.fdatoFieldSpecified;
            }
            set {
                this.fdatoFieldSpecified = value;
            }
        }
        
        public string Fdato6 {
            get {
                return this.fdato6Field;
            }
            set {
                this.fdato6Field = value;
            }
        }
        
        public System.DateTime Regdato {
            get {
                return this.regdatoField;
            }
            set {
                this.regdatoField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool RegdatoSpecified {
            get {
                return this.regdatoFieldSpecified;
            }
            set {
                this.regdatoFieldSpecified = value;
            }
        }
        
        public string Nation {
            get {
                return this.nationField;
            }
            set {
                this.nationField = value;
            }
        }
        
        public string Language {
            get {
                return this.languageField;
            }
            set {
                this.languageField = value;
            }
        }
        
        public string Filemark {
            get {
                return this.filemarkField;
            }
            set {
                this.filemarkField = value;
            }
        }
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public string Addrtype {
            get {
                return this.addrtypeField;
            }
            set {
                this.addrtypeField = value;
            }
        }
        
        public string Patmemo {
            get {
                return this.patmemoField;
            }
            set {
                this.patmemoField = value;
            }
        }
        
        public int Refaddrno {
            get {
                return this.refaddrnoField;
            }
            set {
                this.refaddrnoField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool RefaddrnoSpecified {
            get {
                return this.refaddrnoFieldSpecified;
            }
            set {
                this.refaddrnoFieldSpecified = value;
            }
        }
        
        public string Patheiht {
            get {
                return this.patheihtField;
            }
            set {
                this.patheihtField = value;
            }
        }
        
        public string Patwight {
            get {
                return this.patwightField;
            }
            set {
                this.patwightField = value;
            }
        }
        
        public string Extid1 {
            get {
                return this.extid1Field;
            }
            set {
                this.extid1Field = value;
            }
        }
        
        public string Extid2 {
            get {
                return this.extid2Field;
            }
            set {
                this.extid2Field = value;
            }
        }
        
        public string Owncodes1 {
            get {
                return this.owncodes1Field;
            }
            set {
                this.owncodes1Field = value;
            }
        }
        
        public System.DateTime Changedts {
            get {
                return this.changedtsField;
            }
            set {
                this.changedtsField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool ChangedtsSpecified {
            get {
                return this.changedtsFieldSpecified;
            }
            set {
                this.changedtsFieldSpecified = value;
            }
        }
        
        public string Land_code {
            get {
                return this.land_codeField;
            }
            set {
                this.land_codeField = value;
            }
        }
        
        public string Foreigner {
            get {
                return this.foreignerField;
            }
            set {
                this.foreignerField = value;
            }
        }
        
        public string Smsflag {
            get {
                return this.smsflagField;
            }
            set {
                this.smsflagField = value;
            }
        }
        
        public string Identtype {
            get {
                return this.identtypeField;
            }
            set {
                this.identtypeField = value;
            }
        }
        
        public string Ident {
            get {
                return this.identField;
            }
            set {
                this.identField = value;
            }
        }
        
        public string Uniqueid {
            get {
                return this.uniqueidField;
            }
            set {
                this.uniqueidField = value;
            }
        }
        
        public string Public_id_h_number {
            get {
                return this.public_id_h_numberField;
            }
            set {
                this.public_id_h_numberField = value;
            }
        }
        
        public int Count {
            get {
                return this.countField;
            }
            set {
                this.countField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool CountSpecified {
            get {
                return this.countFieldSpecified;
            }
            set {
                this.countFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.7.3081.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:AWSBLAccgiro_v1")]
    public partial class TAWSROBLAccgiro_v1 {
        
        private double totalAmountOnGiroField;
        
        private bool totalAmountOnGiroFieldSpecified;
        
        private int gironrField;
        
        private bool gironrFieldSpecified;
        
        private string accgnameField;
        
        private string accgadrField;
        
        private string accgpnrField;
        
        private string accgpadrField;
        
        private string useridField;
        
        private System.DateTime datoField;
        
        private bool datoFieldSpecified;
        
        private int payeridField;
        
        private bool payeridFieldSpecified;
        
        private int accpayeridField;
        
        private bool accpayeridFieldSpecified;
        
        private int statusField;
        
        private bool statusFieldSpecified;
        
        private string kidnoField;
        
        private int expnoField;
        
        private bool expnoFieldSpecified;
        
        private string lgirobankField;
        
        private int officenmbrField;
        
        private bool officenmbrFieldSpecified;
        
        private int gironoField;
        
        private bool gironoFieldSpecified;
        
        private int countField;
        
        private bool countFieldSpecified;
        
        public double TotalAmountOnGiro {
            get {
                return this.totalAmountOnGiroField;
            }
            set {
                this.totalAmountOnGiroField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool TotalAmountOnGiroSpecified {
            get {
                return this.totalAmountOnGiroFieldSpecified;
            }
            set {
                this.totalAmountOnGiroFieldSpecified = value;
            }
        }
        
        public int Gironr {
            get {
                return this.gironrField;
            }
            set {
                this.gironrField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool GironrSpecified {
            get {
                return this.gironrFieldSpecified;
            }
            set {
                this.gironrFieldSpecified = value;
            }
        }
        
        public string Accgname {
            get {
                return this.accgnameField;
            }
            set {
                this.accgnameField = value;
            }
        }
        
        public string Accgadr {
            get {
                return this.accgadrField;
            }
            set {
                this.accgadrField = value;
            }
        }
        
        public string Accgpnr {
            get {
                return this.accgpnrField;
            }
            set {
                this.accgpnrField = value;
            }
        }
        
        public string Accgpadr {
            get {
                return this.accgpadrField;
            }
            set {
                this.accgpadrField = value;
            }
        }
        
        public string Userid {
            get {
                return this.useridField;
            }
            set {
                this.useridField = value;
            }
        }
        
        public System.DateTime Dato {
            get {
                return this.datoField;
            }
            set {
                this.datoField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool DatoSpecified {
            get {
                return this.datoFieldSpecified;
            }
            set {
                this.datoFieldSpecified = value;
            }
        }
        
        public int Payerid {
            get {
                return this.payeridField;
            }
            set {
                this.payeridField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool PayeridSpecified {
            get {
                return this.payeridFieldSpecified;
            }
            set {
                this.payeridFieldSpecified = value;
            }
        }
        
        public int Accpayerid {
            get {
                return this.accpayeridField;
            }
            set {
                this.accpayeridField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool AccpayeridSpecified {
            get {
                return this.accpayeridFieldSpecified;
            }
            set {
                this.accpayeridFieldSpecified = value;
            }
        }
        
        public int Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool StatusSpecified {
            get {
                return this.statusFieldSpecified;
            }
            set {
                this.statusFieldSpecified = value;
            }
        }
        
        public string Kidno {
            get {
                return this.kidnoField;
            }
            set {
                this.kidnoField = value;
            }
        }
        
        public int Expno {
            get {
                return this.expnoField;
            }
            set {
                this.expnoField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool ExpnoSpecified {
            get {
                return this.expnoFieldSpecified;
            }
            set {
                this.expnoFieldSpecified = value;
            }
        }
        
        public string Lgirobank {
            get {
                return this.lgirobankField;
            }
            set {
                this.lgirobankField = value;
            }
        }
        
        public int Officenmbr {
            get {
                return this.officenmbrField;
            }
            set {
                this.officenmbrField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool OfficenmbrSpecified {
            get {
                return this.officenmbrFieldSpecified;
            }
            set {
                this.officenmbrFieldSpecified = value;
            }
        }
        
        public int Girono {
            get {
                return this.gironoField;
            }
            set {
                this.gironoField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool GironoSpecified {
            get {
                return this.gironoFieldSpecified;
            }
            set {
                this.gironoFieldSpecified = value;
            }
        }
        
        public int Count {
            get {
                return this.countField;
            }
            set {
                this.countField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool CountSpecified {
            get {
                return this.countFieldSpecified;
            }
            set {
                this.countFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.7.3081.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:AWSBLAccaction_v1")]
    public partial class TAWSROBLAccaction_v1 {
        
        private int recnrField;
        
        private bool recnrFieldSpecified;
        
        private int gironrField;
        
        private bool gironrFieldSpecified;
        
        private int acctypeidField;
        
        private bool acctypeidFieldSpecified;
        
        private System.DateTime dateactionField;
        
        private bool dateactionFieldSpecified;
        
        private System.DateTime termdateField;
        
        private bool termdateFieldSpecified;
        
        private string useridField;
        
        private string initField;
        
        private int amountField;
        
        private bool amountFieldSpecified;
        
        private int gebyrField;
        
        private bool gebyrFieldSpecified;
        
        private System.DateTime mgirotsField;
        
        private bool mgirotsFieldSpecified;
        
        private System.DateTime paydayField;
        
        private bool paydayFieldSpecified;
        
        private string makulertField;
        
        private int girobetrefField;
        
        private bool girobetrefFieldSpecified;
        
        private string gironoteField;
        
        private int countField;
        
        private bool countFieldSpecified;
        
        public int Recnr {
            get {
                return this.recnrField;
            }
            set {
                this.recnrField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool RecnrSpecified {
            get {
                return this.recnrFieldSpecified;
            }
            set {
                this.recnrFieldSpecified = value;
            }
        }
        
        public int Gironr {
            get {
                return this.gironrField;
            }
            set {
                this.gironrField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool GironrSpecified {
            get {
                return this.gironrFieldSpecified;
            }
            set {
                this.gironrFieldSpecified = value;
            }
        }
        
        public int Acctypeid {
            get {
                return this.acctypeidField;
            }
            set {
                this.acctypeidField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool AcctypeidSpecified {
            get {
                return this.acctypeidFieldSpecified;
            }
            set {
                this.acctypeidFieldSpecified = value;
            }
        }
        
        public System.DateTime Dateaction {
            get {
                return this.dateactionField;
            }
            set {
                this.dateactionField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool DateactionSpecified {
            get {
                return this.dateactionFieldSpecified;
            }
            set {
                this.dateactionFieldSpecified = value;
            }
        }
        
        public System.DateTime Termdate {
            get {
                return this.termdateField;
            }
            set {
                this.termdateField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool TermdateSpecified {
            get {
                return this.termdateFieldSpecified;
            }
            set {
                this.termdateFieldSpecified = value;
            }
        }
        
        public string Userid {
            get {
                return this.useridField;
            }
            set {
                this.useridField = value;
            }
        }
        
        public string Init {
            get {
                return this.initField;
            }
            set {
                this.initField = value;
            }
        }
        
        public int Amount {
            get {
                return this.amountField;
            }
            set {
                this.amountField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool AmountSpecified {
            get {
                return this.amountFieldSpecified;
            }
            set {
                this.amountFieldSpecified = value;
            }
        }
        
        public int Gebyr {
            get {
                return this.gebyrField;
            }
            set {
                this.gebyrField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool GebyrSpecified {
            get {
                return this.gebyrFieldSpecified;
            }
            set {
                this.gebyrFieldSpecified = value;
            }
        }
        
        public System.DateTime Mgirots {
            get {
                return this.mgirotsField;
            }
            set {
                this.mgirotsField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool MgirotsSpecified {
            get {
                return this.mgirotsFieldSpecified;
            }
            set {
                this.mgirotsFieldSpecified = value;
            }
        }
        
        public System.DateTime Payday {
            get {
                return this.paydayField;
            }
            set {
                this.paydayField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool PaydaySpecified {
            get {
                return this.paydayFieldSpecified;
            }
            set {
                this.paydayFieldSpecified = value;
            }
        }
        
        public string Makulert {
            get {
                return this.makulertField;
            }
            set {
                this.makulertField = value;
            }
        }
        
        public int Girobetref {
            get {
                return this.girobetrefField;
            }
            set {
                this.girobetrefField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool GirobetrefSpecified {
            get {
                return this.girobetrefFieldSpecified;
            }
            set {
                this.girobetrefFieldSpecified = value;
            }
        }
        
        public string Gironote {
            get {
                return this.gironoteField;
            }
            set {
                this.gironoteField = value;
            }
        }
        
        public int Count {
            get {
                return this.countField;
            }
            set {
                this.countField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool CountSpecified {
            get {
                return this.countFieldSpecified;
            }
            set {
                this.countFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAccactionOnGironr", WrapperNamespace="urn:AWSBLAccaction_v1-IAWSBLAccaction_v1", IsWrapped=true)]
    public partial class GetAccactionOnGironrRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public int Gironr;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public Galsarix.Ics.Client.Api.TAuthObj AuthObj;
        
        public GetAccactionOnGironrRequest() {
        }
        
        public GetAccactionOnGironrRequest(int Gironr, Galsarix.Ics.Client.Api.TAuthObj AuthObj) {
            this.Gironr = Gironr;
            this.AuthObj = AuthObj;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAccactionOnGironrResponse", WrapperNamespace="urn:AWSBLAccaction_v1-IAWSBLAccaction_v1", IsWrapped=true)]
    public partial class GetAccactionOnGironrResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public Galsarix.Ics.Client.Api.TAWSROBLAccaction_v1[] @return;
        
        public GetAccactionOnGironrResponse() {
        }
        
        public GetAccactionOnGironrResponse(Galsarix.Ics.Client.Api.TAWSROBLAccaction_v1[] @return) {
            this.@return = @return;
        }
    }
}
