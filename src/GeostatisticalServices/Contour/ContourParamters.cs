/*
 * Holds the start value, end value and step that define a run of contour levels as three mutable
 * doubles, set together by the constructor. Any values, including a zero or negative step or an
 * end below the start, are stored as given.
 */
using System;

namespace GeostatisticalServices.Contour
{
    public class ContourParamters
    {
        private Double _StarValue;
        private Double _EndValue;
        private Double _Step;

        public ContourParamters(Double StarValue, Double EndValue, Double Step)
        {
            this.StarValue = StarValue;
            this.EndValue = EndValue;
            this.Step = Step;
        }

        public Double EndValue
        {
            get { return _EndValue; }
            set { _EndValue = value; }
        }

        public Double StarValue
        {
            get { return _StarValue; }
            set { _StarValue = value; }
        }

        public Double Step
        {
            get { return _Step; }
            set { _Step = value; }
        }
    }
}
