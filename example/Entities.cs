/*
 * Two example entities: a Country holds its Cities, and each City points back through CountryId
 * and Country; both print as their Name.
 */
using Ralrolio.Core.Domain.Entities;
using System.Collections.Generic;

namespace Ralrolio.Example.Data
{
    public class Country : Entity
    {
        public string Name { get; set; }

        public virtual IList<City> Cities { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class City : Entity
    {
        public string Name { get; set; }

        /// <summary>
        /// Concurrency token through VersionConvention; the application raises it on each change.
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// CountryId names the Country by id, so a City can be saved with only the id, as
        /// Program.cs does with CountryId = 1.
        /// </summary>
        public int CountryId { get; set; }

        public byte[] CoatOfArms { get; set; }

        public virtual Country Country { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
