/*
 * Data-contract enum of database population modes, each member marked EnumMember so serializers
 * exchange it by name.
 */
using System.Runtime.Serialization;

namespace Ralrolio.Core.Infraestructure.Data.Initializers.Populaters
{
    [DataContract]
    public enum PopulationMode
    {
        [EnumMember]
        INSTALL,
        [EnumMember]
        UPDATE,
        [EnumMember]
        DEVELOPMENT,
        [EnumMember]
        TEST,
        [EnumMember]
        DISABLED
    }
}
