/*
 * Giro status codes stored as integers, mostly spaced ten apart.
 */
namespace Galsarix.Ics.FileFormats.HoveMedicalSystemX {
    public enum SystemXGiroStatus {
        OpprettetGiro = 10,
        Utskrift = 20,
        Purring1 = 30,
        Purring2 = 40,
        Inkassovarsel = 50,
        Inkasso = 60,
        Makulert = 70,
        Ettergitt = 80,
        Betalt = 90,
        /// <summary>
        /// Declared last, but numerically between Utskrift (20) and Purring1 (30).
        /// </summary>
        Delettergitt = 24,
        Delbetalt = 27
    }
}
