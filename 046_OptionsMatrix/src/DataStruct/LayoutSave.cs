/*
 * Holds a class-type code and a start month as two settable strings.
 */
namespace OptionsMatrix.DataStruct
{
    class LayoutSave
    {
        public string ClassTypeInfoCode { get; set; }
        public string StartMonth { get; set; }
    }
}
