using System;
using System.IO;
using Bralavia.ManageWPK.Domain.Adapters;
using Bralavia.ManageWPK.Domain.Dtos;
using Bralavia.ManageWPK.Domain.Services;

namespace Bralavia.ManageWPK.Example
{
    /// <summary>
    /// Packages a release folder, unpacks the package, uploads the unpacked version and deletes it again.
    /// Arguments: source folder, executable name, packet type, FTP host.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string workPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(workPath);

            PackageDto packageDto = new PackageDto { SourcePath = args[0], ExeName = args[1], PacketType = int.Parse(args[2]), DestinationPath = workPath };
            Console.WriteLine($"Package: {new PackageService(new ZipAdapter(true)).Execute(packageDto)}");

            string unpackagePath = Path.Combine(workPath, "unpackage");
            UnpackageDto unpackageDto = new UnpackageDto { SourceFileName = Directory.GetFiles(workPath)[0], DestinationPath = unpackagePath };
            Console.WriteLine($"Unpackage: {new UnpackageService(new ZipAdapter(true)).Execute(unpackageDto)}");

            FtpConfigurationDto ftpConfigurationDto = new FtpConfigurationDto { Host = args[3], LocalPath = unpackagePath };
            Console.WriteLine($"Upload: {new UploadService(new FtpAdapter()).Execute(ftpConfigurationDto)}");

            // The upload has set RemotePath to the version's Location.
            Console.WriteLine($"Delete: {new DeleteService(new FtpAdapter()).Execute(ftpConfigurationDto)}");

            Directory.Delete(workPath, true);
        }
    }
}
