// Stands in for the Arbiter's FTP server (port 21): one login, its SD card (letter case ignored) and its LIST format,
// on FubarDev.FtpServer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FubarDev.FtpServer;
using FubarDev.FtpServer.AccountManagement;
using FubarDev.FtpServer.CommandHandlers;
using FubarDev.FtpServer.Commands;
using FubarDev.FtpServer.Features;
using FubarDev.FtpServer.FileSystem;
using FubarDev.FtpServer.FileSystem.DotNet;
using FubarDev.FtpServer.ServerCommands;
using Microsoft.Extensions.DependencyInjection;

namespace ArbiterDevice
{
    internal sealed class DeviceFtp : IDisposable
    {
        private readonly ServiceProvider services;
        private readonly IFtpServerHost host;

        public DeviceFtp(string folder, string user, string password, IPAddress address)
        {
            ServiceCollection sc = new ServiceCollection();
            sc.AddFtpServer(builder => { });
            sc.Configure<FtpServerOptions>(opt => { opt.ServerAddress = address.ToString(); opt.Port = 21; });
            sc.AddSingleton<IFileSystemClassFactory>(new SdCardFactory(folder));
            sc.AddSingleton<IMembershipProvider>(new DeviceLogin(user, password));
            // registered last, so its LIST handler replaces the package's
            sc.AddSingleton<IFtpCommandHandlerScanner>(new AssemblyFtpCommandHandlerScanner(typeof(DeviceListCommandHandler).Assembly));
            services = sc.BuildServiceProvider();
            host = services.GetRequiredService<IFtpServerHost>();
            host.StartAsync(CancellationToken.None).GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            host.StopAsync(CancellationToken.None).GetAwaiter().GetResult();
            services.Dispose();
        }
    }

    internal sealed class SdCardFactory : IFileSystemClassFactory
    {
        private readonly string root;

        public SdCardFactory(string root) { this.root = root; }

        public Task<IUnixFileSystem> Create(IAccountInformation accountInformation)
        {
            return Task.FromResult<IUnixFileSystem>(new SdCardFileSystem(root));
        }
    }

    // The .NET file system, with names matched ignoring letter case (the device's FAT card): "/Shows/" is "shows/".
    internal sealed class SdCardFileSystem : DotNetFileSystem, IUnixFileSystem
    {
        public SdCardFileSystem(string root) : base(root, false) { }

        public new StringComparer FileSystemEntryComparer { get { return StringComparer.OrdinalIgnoreCase; } }

        public new async Task<IUnixFileSystemEntry> GetEntryByNameAsync(IUnixDirectoryEntry directoryEntry, string name, CancellationToken cancellationToken)
        {
            IReadOnlyList<IUnixFileSystemEntry> entries = await GetEntriesAsync(directoryEntry, cancellationToken);
            return entries.FirstOrDefault(e => string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    internal sealed class DeviceLogin : IMembershipProvider
    {
        private readonly string user;
        private readonly string password;

        public DeviceLogin(string user, string password) { this.user = user; this.password = password; }

        public Task<MemberValidationResult> ValidateUserAsync(string username, string password)
        {
            if (username != user || password != this.password)
                return Task.FromResult(new MemberValidationResult(MemberValidationStatus.InvalidLogin));
            ClaimsIdentity identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, username) }, "device");
            return Task.FromResult(new MemberValidationResult(MemberValidationStatus.AuthenticatedUser, new ClaimsPrincipal(identity)));
        }
    }

    // LIST in the device's format: a line per file, comma-separated fields, the third being the file name.
    [FtpCommandHandler("LIST")]
    public sealed class DeviceListCommandHandler : FtpCommandHandler
    {
        public override async Task<IFtpResponse> Process(FtpCommand command, CancellationToken cancellationToken)
        {
            await FtpContext.ServerCommandWriter.WriteAsync(
                new SendResponseServerCommand(new FtpResponse(150, "Opening data connection.")), cancellationToken);
            await FtpContext.ServerCommandWriter.WriteAsync(new DataConnectionServerCommand(WriteList, command), cancellationToken);
            return null;
        }

        private async Task<IFtpResponse> WriteList(IFtpDataConnection dataConnection, CancellationToken cancellationToken)
        {
            IFileSystemFeature fs = Connection.Features.Get<IFileSystemFeature>();
            StringBuilder list = new StringBuilder();
            foreach (IUnixFileEntry file in (await fs.FileSystem.GetEntriesAsync(fs.CurrentDirectory, cancellationToken)).OfType<IUnixFileEntry>())
                list.Append("F," + file.Size + "," + file.Name + "\r\n");
            byte[] buf = Encoding.ASCII.GetBytes(list.ToString());
            await dataConnection.Stream.WriteAsync(buf, 0, buf.Length, cancellationToken);
            return null;
        }
    }
}
