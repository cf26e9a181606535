/*
 * Describes how to print a document: page orientation, copy count and collation, with one copy by
 * default.
 */
using System;

namespace RalriDex.Core.Models
{
    public enum Orientation {PORTRAIT, LANDSCAPE }
    [Serializable]
    public class PrintSettings
    {
        /// <summary>
        /// Defaults to PORTRAIT, the enum's first value.
        /// </summary>
        private Orientation orientation;
        private int numberOfCopies;
        /// <summary>
        /// Defaults to false.
        /// </summary>
        private bool collate;

        public PrintSettings()
        {
            // Copy count is not range-checked, so a setter can still store zero or negative
            // values.
            numberOfCopies = 1;

        }
        public Orientation Orientation { get => orientation; set => orientation = value; }
        public int NumberOfCopies { get => numberOfCopies; set => numberOfCopies = value; }
        public bool Collate { get => collate; set => collate = value; }
    }
}
