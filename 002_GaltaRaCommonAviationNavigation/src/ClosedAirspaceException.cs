/*
 * Defines an exception type that carries nothing beyond the base Exception.
 */
using System;

namespace GaltaRa.Common.Aviation.Navigation
{

    public class ClosedAirspaceException : Exception
    {
        public ClosedAirspaceException() : base()
        {

        }
    }



}
