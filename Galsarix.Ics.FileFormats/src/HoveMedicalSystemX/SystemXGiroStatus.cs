using System.Linq;

namespace Galsarix.Ics.FileFormats.HoveMedicalSystemX {
    /// <summary>
    /// Translates from Ics.Library.PaymentIntention to HoveMedicalSystemX Giro status
    /// </summary>
    /// <remarks>
    /// The value is called "kodetype" in SystemX
    /// </remarks>
    public enum SystemXGiroStatus {
      

        /// <summary>
        /// Opprettet giro
        /// </summary>
        OpprettetGiro = 10,

        /// <summary>
        /// Utskrift
        /// </summary>
        Utskrift = 20,

        /// <summary>
        /// Purring 1
        /// </summary>
        Purring1 = 30,

        /// <summary>
        /// Purring 2
        /// </summary>
        Purring2 = 40,

        /// <summary>
        /// Inkassovarsel 
        /// </summary>
        Inkassovarsel = 50,

        /// <summary>
        /// Inkasso
        /// </summary>
        Inkasso = 60,

        /// <summary>
        /// Makulert
        /// </summary>
        Makulert = 70,

        /// <summary>
        /// Ettergitt
        /// </summary>
        Ettergitt = 80,

        /// <summary>
        /// Betalt
        /// </summary>
        Betalt = 90,

        /// <summary>
        /// Delettergitt
        /// </summary>
        Delettergitt = 24, 

        /// <summary>
        /// Delbetalt
        /// </summary>
        Delbetalt = 27  
    }
}
