using System;

namespace LorreLor
{
    /// <summary>
    /// The year (or years) shown in a program's copyright line.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class AssemblyCopyrightYearAttribute : Attribute
    {
        public AssemblyCopyrightYearAttribute(string copyrightYear)
        {
            CopyrightYear = copyrightYear;
        }

        public string CopyrightYear { get; }
    }
}
