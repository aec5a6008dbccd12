/*
 * Field container whose members follow, in order and width, the Windows PE/COFF file header; a
 * struct's fields are laid out sequentially by default.
 */
namespace Dalnorex.Utility
{
    public struct _IMAGE_FILE_HEADER
    {
        public ushort Machine;
        public ushort NumberOfSections;
        public uint TimeDateStamp;
        public uint PointerToSymbolTable;
        public uint NumberOfSymbols;
        public ushort SizeOfOptionalHeader;
        public ushort Characteristics;
    }
}
