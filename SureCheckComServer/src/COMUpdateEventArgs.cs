/*
 * Event data naming an item by Guid, one of its properties, and that property's new string value.
 */
using System;

namespace SureCheckComServer
{
    public class COMUpdateEventArgs : EventArgs
    {
        public Guid Id { get; set; }
        public string PropertyName { get; set; }
        public string Value { get; set; }
    }
}
