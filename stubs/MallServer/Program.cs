// Entry point of the mall server stand-in (see Server.cs):
// dotnet run --project stubs/MallServer -- --urls http://127.0.0.1:5080
namespace MallServer
{
    public static class Program
    {
        public static void Main(string[] args) => Server.Run(args);
    }
}
