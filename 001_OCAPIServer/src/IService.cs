namespace OCAPIServer
{
    /// <summary>
    /// Template Method Pattern
    /// All kinds of services in TCPService have to obey the template
    /// </summary>
    public interface IService
    {
        void Run();
        void Shutdown();
        
        int Port { get; set; }
        int TimeOut { get; set; }
        string ServiceName { get; set; }
    }
}
