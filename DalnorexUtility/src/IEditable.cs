/*
 * Editing contract: a CanEdit check, an Edit call and an Edited event.
 */
using System;

namespace Dalnorex.Utility
{
    public interface IEditable
    {
        event Action Edited;
        bool CanEdit();
        void Edit();
    }
}
