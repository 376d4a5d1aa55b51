/*
 * Base for one certificate summary. Derived constructors fill the protected setters from a parsed
 * CertItemList, and this class derives presence, per-field validity flags and display strings from
 * them. IsValid needs all of these: the certificate is present, issuer and subject are non-empty,
 * the start date is not in the future, and the end date is not in the past. Static helpers parse
 * en-US date strings as UTC, format dates back as GMT text, and reduce distinguished-name strings
 * to a single name.
 */
using lre = VCIConfig.LangResources.Resources;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace VCIConfig.ViewModel
{
    public abstract class CertInfoBase
    {
        public abstract WlanCertType CertType
        {
            get;
        }

        public bool IsPresent
        {
            get
            {
                // Any non-empty value other than "0" counts as present, so "1" and "yes" both mean
                // present, while null means absent.
                return !string.IsNullOrEmpty(IsPresentString) && (IsPresentString != "0");
            }
        }
        
        public string IsPresentString
        { get; protected set; }

        
        public string Issuer
        { get; protected set; }

        
        public string Subject
        { get; protected set; }

        
        public DateTime? StartDate
        { get; protected set; }

        public string StartDateString
        {
            get
            {
                return ConvertDateTime(StartDate);
            }
        }

        public DateTime? EndDate
        { get; protected set; }

        public string EndDateString
        {
            get
            {
                return ConvertDateTime(EndDate);
            }
        }

        public bool IsInvalidIssuer
        {
            get
            {
                return IsPresent && string.IsNullOrEmpty(Issuer);
            }
        }

        public bool IsInvalidSubject
        {
            get
            {
                return IsPresent && string.IsNullOrEmpty(Subject);
            }
        }

        /// <summary>
        /// A missing or unparsable start date (null) is never flagged, because IsInFuture returns
        /// false for null.
        /// </summary>
        public bool IsInvalidStartDate
        {
            get
            {
                return IsInFuture(StartDate);
            }
        }

        /// <summary>
        /// Like the start date, a null end date is not flagged as invalid.
        /// </summary>
        public bool IsInvalidEndDate
        {
            get
            {
                return IsInPast(EndDate);
            }
        }

        /// <summary>
        /// Virtual so ClientCertInfo can add its private-key requirement on top of these checks.
        /// </summary>
        public virtual bool IsValid
        {
            get
            {
                return IsPresent && !IsInvalidIssuer && !IsInvalidSubject && !IsInvalidStartDate && !IsInvalidEndDate;
            }
        }

        /// <summary>
        /// Returns null for empty or whitespace input and for any parse failure, logging only at
        /// debug level. AssumeUniversal treats text without a zone as UTC.
        /// </summary>
        protected static DateTime? ParseDateTime(string date)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(date))
                {
                    return DateTime.Parse(date, CultureInfo.GetCultureInfo("en-US"), DateTimeStyles.AssumeUniversal);
                }
            }
            catch (Exception ex)
            {
                Logger.Debug("ParseDateTime <" + date + "> failed: " + ex.Message, Logger.Actual());
            }

            return null;
        }

        /// <summary>
        /// Renders the date in UTC with the pattern "MMM dd yyyy HH:mm:ss" followed by " GMT".
        /// Returns null for a null date.
        /// </summary>
        protected static string ConvertDateTime(DateTime? date)
        {
            try
            {
                if (date != null)
                {
                    return (((DateTime)date).ToUniversalTime()).ToString("MMM dd yyyy HH:mm:ss") + " GMT";
                }
            }
            catch (Exception ex)
            {
                Logger.Debug(string.Format("{0} <{1}> failed: {2}", Logger.Actual(), date, ex.Message), Logger.Actual());
            }

            return null;
        }

        /// <summary>
        /// Splits on commas, then each part on '='. Text after the first '=' is rejoined, so
        /// "O=C=D" yields key O with value "C=D". A part without '=' is appended with a comma to
        /// the previous value: "CN=A,B" yields CN "A,B". If there is no previous entry, such a part
        /// is dropped.
        /// </summary>
        protected static CertItemList ExtractAttributes(string value)
        {
            CertItemList certAttributes = new CertItemList();
            if (!string.IsNullOrWhiteSpace(value))
            {
                List<string> temp = value.Split(',').ToList();
                for (int i = 0; i < temp.Count; i++)
                {
                    string[] tmp = temp[i].Split('=');
                    if (tmp.Length > 1)
                    {
                        certAttributes.Add(tmp[0], string.Join("=", tmp, 1, tmp.Length - 1));
                    }
                    else
                    {
                        // always concat the extracted parts to the last certAttribute
                        // it can happen that the last certAttribute don't have a value
                        certAttributes.ConcatValue(temp[i], ",");
                    }
                }
            }

            return certAttributes;
        }

        /// <summary>
        /// Prefers CN, then OU, then O, taking the first non-empty one. If none is found, the whole
        /// input string is returned unchanged, which may be null.
        /// </summary>
        protected string ExtractCommonName(string value)
        {
            return ExtractAttributes(value).TryGetFallback(value, "CN", "OU", "O");
        }

        /// <summary>
        /// Compares in UTC against the current time. A null date is never in the past.
        /// </summary>
        protected static bool IsInPast(DateTime? date)
        {
            if (date != null)
            {
                return ((DateTime)date).ToUniversalTime().CompareTo(DateTime.UtcNow) < 0;
            }

            return false;
        }

        /// <summary>
        /// Same as IsInPast, but true only for dates strictly after now.
        /// </summary>
        protected static bool IsInFuture(DateTime? date)
        {
            if (date != null)
            {
                return ((DateTime)date).ToUniversalTime().CompareTo(DateTime.UtcNow) > 0;
            }

            return false;
        }

        public override string ToString()
        {
            return string.Format("CertType: {0}, IsPresent: {1}, Issuer: <{2}>, Subject: <{3}>, StartDate: <{4}>, EndDate: <{5}>", CertType, IsPresentString, Issuer, Subject, StartDateString, EndDateString);
        }
    }
}
