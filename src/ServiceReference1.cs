/*
 * Declares the SOAP contract and a thin WCF client, where each client method only forwards to the
 * channel ClientBase opens from configuration. As the registry's public API works, the calls form
 * a session: Zaloguj with the user key first, then DaneSzukaj and DanePobierzPelnyRaport, and
 * Wyloguj with the session identifier at the end.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

// Client of the public company registry (GUS BIR), as a service reference gives it: only the
// members that POS_DajKontrahenta calls. Its endpoint is the "BIR" client endpoint of Web.config.
namespace welrotix.ServiceReference1
{
    /// <summary>
    /// The contract name and namespace must equal those in the service's WSDL, or the search
    /// parameters serialize under names the service does not recognize.
    /// </summary>
    [DataContract(Name = "ParametryWyszukiwania", Namespace = "http://CIS/BIR/PUBL/2014/07/DataContract")]
    public class ParametryWyszukiwania
    {
        /// <summary>
        /// With EmitDefaultValue false, a null Nip is left out of the message altogether.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Nip { get; set; }
    }

    /// <summary>
    /// ConfigurationName is what the endpoint entry's contract attribute in config must name for
    /// WCF to find it.
    /// </summary>
    [ServiceContract(Namespace = "http://CIS/BIR/PUBL/2014/07", ConfigurationName = "ServiceReference1.IUslugaBIRzewnPubl")]
    public interface IUslugaBIRzewnPubl
    {
        /// <summary>
        /// Each Action and ReplyAction string must equal the SOAP action the service publishes for
        /// that operation, since WCF sends it in the message header.
        /// </summary>
        [OperationContract(Action = "http://CIS/BIR/PUBL/2014/07/IUslugaBIRzewnPubl/Zaloguj", ReplyAction = "http://CIS/BIR/PUBL/2014/07/IUslugaBIRzewnPubl/ZalogujResponse")]
        string Zaloguj(string pKluczUzytkownika);

        [OperationContract(Action = "http://CIS/BIR/PUBL/2014/07/IUslugaBIRzewnPubl/Wyloguj", ReplyAction = "http://CIS/BIR/PUBL/2014/07/IUslugaBIRzewnPubl/WylogujResponse")]
        bool Wyloguj(string pIdentyfikatorSesji);

        [OperationContract(Action = "http://CIS/BIR/PUBL/2014/07/IUslugaBIRzewnPubl/DaneSzukaj", ReplyAction = "http://CIS/BIR/PUBL/2014/07/IUslugaBIRzewnPubl/DaneSzukajResponse")]
        string DaneSzukaj(ParametryWyszukiwania pParametryWyszukiwania);

        [OperationContract(Action = "http://CIS/BIR/PUBL/2014/07/IUslugaBIRzewnPubl/DanePobierzPelnyRaport", ReplyAction = "http://CIS/BIR/PUBL/2014/07/IUslugaBIRzewnPubl/DanePobierzPelnyRaportResponse")]
        string DanePobierzPelnyRaport(string pRegon, string pNazwaRaportu);
    }

    /// <summary>
    /// With no constructor declared, only the parameterless ClientBase constructor is used, and it
    /// takes the single endpoint configured for this contract.
    /// </summary>
    public class UslugaBIRzewnPublClient : ClientBase<IUslugaBIRzewnPubl>, IUslugaBIRzewnPubl
    {
        public string Zaloguj(string pKluczUzytkownika) { return Channel.Zaloguj(pKluczUzytkownika); }
        public bool Wyloguj(string pIdentyfikatorSesji) { return Channel.Wyloguj(pIdentyfikatorSesji); }
        public string DaneSzukaj(ParametryWyszukiwania pParametryWyszukiwania) { return Channel.DaneSzukaj(pParametryWyszukiwania); }
        public string DanePobierzPelnyRaport(string pRegon, string pNazwaRaportu) { return Channel.DanePobierzPelnyRaport(pRegon, pNazwaRaportu); }
    }
}
