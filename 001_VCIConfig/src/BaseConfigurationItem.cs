/*
 * Keeps a configuration entry's Identifier and Name in the inherited property dictionary, so each
 * assignment raises a change notification when the value differs. New items start with empty
 * strings or copy another item through DeepCopy, which Clone also uses, and equality and hashing
 * depend on both strings together.
 */
using Generics.Utils;
using VocomViewModel;
using System;
using System.Linq;

namespace VCIConfig
{
    public class BaseConfigurationItem : INotifyPropertyChangedDictionaryImpl, ICloneable, IEquatable<BaseConfigurationItem>
    {
        public BaseConfigurationItem()
        {
            this.Clear();
        }

        public BaseConfigurationItem(BaseConfigurationItem presentConfiguration)
        {
            this.DeepCopy(presentConfiguration);
        }

        public string Identifier
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string Name
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public object Clone()
        {
            return new BaseConfigurationItem(this);
        }

        public void DeepCopy(BaseConfigurationItem from)
        {
            // A null source resets the item instead of throwing, so new
            // BaseConfigurationItem(null) gives an item with two empty strings.
            if (from == null)
            {
                Clear();
                return;
            }

            Identifier = from.Identifier;
            Name = from.Name;
        }

        public void Clear()
        {
            Identifier = string.Empty;
            Name = string.Empty;
        }

        public bool Equals(BaseConfigurationItem other)
        {
            bool result = true;

            if (other == null)
            {
                return false;
            }

            // This is a reference check only, since == is not overloaded here, and it skips the
            // field comparison for the same instance.
            if (this == other)
            {
                return true;
            }

            result &= object.Equals(Identifier, other.Identifier);
            result &= object.Equals(Name, other.Name);
            return result;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (this == obj)
            {
                return true;
            }
            // An argument of another type becomes null through as, so it compares unequal.
            return this.Equals(obj as BaseConfigurationItem);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply wrap on overflow instead of throwing, and a null field
            // adds 0, so a null Identifier leaves just the Name's hash.
            unchecked
            {
                var result = (Identifier != null ? Identifier.GetHashCode() : 0);
                result = (result * 397) ^ (Name != null ? Name.GetHashCode() : 0);
                return result;
            }
        }

    }
}
