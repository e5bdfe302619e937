using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    [GeneratedCode("XmlSchemaClassGenerator", "2.0.502.0")]
    public interface IVehicleGroup
    {
        string CarsCoded { get; set; }

        Collection<VehichleType> Car { get; }

        Collection<CarCaravanType> CarCaravan { get; }
    }
}
