/*
 * Generic file-based invoice source that builds the configured invoice file reader through the
 * Unity container and passes it, with the settings, to FileImplementationBase.
 */
using Unity;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Files
{
    public class GenericFileImplementation : FileImplementationBase<GenericFileSettings, IInvoiceFileReader>
    {
        public GenericFileImplementation(GenericFileSettings settings, IUnityContainer container) :
            base(settings, FileInvoiceReader.CreateFileReader(container, settings.FileReaderImplementation, settings.CodePage, settings.FileReaderSettings))
        {
        }
    }
}
