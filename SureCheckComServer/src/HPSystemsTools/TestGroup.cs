/*
 * A named group holding the Guids of its tests, as built by GroupLoad.
 */
using Interfaces;
using System;
using System.Collections.Generic;

namespace HPSystemsTools
{
    public class TestGroup : ITestGroupComponent
    {
        public string Name { get; set; }
        public IEnumerable<Guid> Tests { get; set; }
    }
}
