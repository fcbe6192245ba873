/*
 * Describes a cinema or session attribute whose display texts each come as a main form, an
 * alternate form and a translation list, and hands each pair out as a Translatable for
 * language-specific display. Two attributes are equal when their short names match, whatever their
 * other fields hold.
 */
namespace Calrevel.Connect
{
    using System;
    using System.Collections.Generic;
    using Calrevel.Web.Domain;
    using Calrevel.Web.Language;

    public class Attribute : IIdentifiable, IEquatable<Attribute>
    {
        public string ID { get; set; }
        public string Description { get; set; }
        public string ShortName { get; set; }
        public string AltDescription { get; set; }
        public string AltShortName { get; set; }
        public string Message { get; set; }
        public string MessageAlt { get; set; }
        public string SalesChannels { get; set; }
        public int DisplayPriority { get; set; }

        public bool IsUsedForConcepts { get; set; }
        public bool IsUsedForSessionAdvertising { get; set; }
        public string HOPK { get; set; }

        public ICollection<Translation> DescriptionTranslations { get; set; }
        public ICollection<Translation> ShortNameTranslations { get; set; }
        public ICollection<Translation> MessageTranslations { get; set; }

        public ICollection<string> SessionAttributeCinemaIDs { get; set; }

        /// <summary>
        /// Compares ShortName alone, so two attributes with different IDs but the same short name
        /// count as equal; a null other throws NullReferenceException.
        /// </summary>
        public bool Equals(Attribute other)
        {
            return ShortName == other.ShortName;
        }

        /// <summary>
        /// Each display getter builds a new Translatable on every call from the main text, the
        /// alternate text and the matching translation list.
        /// </summary>
        public Translatable GetDisplayDescription()
        {
            return new Translatable(Description, AltDescription, DescriptionTranslations);
        }

        public Translatable GetDisplayShortName()
        {
            return new Translatable(ShortName, AltShortName, ShortNameTranslations);
        }

        public Translatable GetDisplayMessage()
        {
            return new Translatable(Message, MessageAlt, MessageTranslations);
        }
    }
}
