namespace NamedPipesHelper
{
    /// <summary>
    /// Members are written to XML by name, so renaming one changes the encoded text.
    /// </summary>
    public static class Enums
    {
        public enum CommandType
        {
            Connect,
            Quit,
        }

        public enum ResponseType
        {
            OK,
            Ready,
            Error,
            Unknown,
        }
    }
}
