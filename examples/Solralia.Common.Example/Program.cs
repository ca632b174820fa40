// Example of Solralia.Common's jobs as a library. The S3 part talks to the endpoint that
// AWS_ENDPOINT_URL_S3 names (moto_server on 127.0.0.1, see README).
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using ClosedXML.Excel;
using Solralia.Common.Helpers;
using Solralia.Common.Models.Api;
using Solralia.Common.Models.DTO.v2;
using Solralia.Common.Utility;

// Runs the library's helpers one after another: hashing, MAC and e-mail checks, model validation,
// and an Excel export that is read back with ClosedXML. It ends with an S3 round trip. The export
// file written to the temp folder is the same file later uploaded, so the Excel step must run
// before the S3 step.
Console.WriteLine($"SHA-256 of \"abc\": {HashHelper.ComputeSha256Hash("abc")}");
// The same address is tried in three notations to show which separators the check accepts.
foreach (var mac in new[] { "00-1A-2B-3C-4D-5E", "001a.2b3c.4d5e", "00:1A:2B:3C:4D:5E" })
    Console.WriteLine($"MAC {mac}: {mac.IsMacAddress()}");
foreach (var email in new[] { "someone@example.com", "someone at example" })
    Console.WriteLine($"e-mail {email}: {email.IsEmail()}");
Console.WriteLine($"empty e-mail: {"".IsEmail()}");

var products = new List<UserProductModel>
{
    new() { Id = 1, UserId = 7, ProductId = 70, MacAddress = "00-1A-2B-3C-4D-5E", SerialNumber = "SN-1", PurchaseLocaleId = 1 },
    new() { Id = 2, UserId = 8, ProductId = 70, MacAddress = "00:1A:2B:3C:4D:5F", SerialNumber = "SN-2", PurchaseLocaleId = 1 },
};
foreach (var p in products)
    Console.WriteLine($"model {p.SerialNumber} valid: {p.IsValid()}");

var path = Path.Combine(Path.GetTempPath(), "user-products.xlsx");
// The exported bytes are written to a fixed temp path, replacing any earlier file there.
await File.WriteAllBytesAsync(path, await ExportUtility.ExportListToExcel(products));
using (var book = new XLWorkbook(path))
{
    var sheet = book.Worksheet(1);
    // The count is the last used row's number minus one, so one row, the first, is left out.
    Console.WriteLine($"exported {path}: {sheet.LastRowUsed()!.RowNumber() - 1} rows");
    // Prints the first five cells of every used row, the first row included.
    foreach (var row in sheet.RowsUsed())
        Console.WriteLine("  " + string.Join(" | ", row.Cells(1, 5).Select(c => c.GetText())));
}

// Only the generated RegistrationUuid is printed; the padded, mixed-case e-mail is set but never
// shown.
var registration = new AppUserRegistrationCreateRequestModel { Email = " Some.One@Example.COM " };
Console.WriteLine($"registration UUID: {registration.RegistrationUuid}");

// The same credentials and region go to the direct client and to every AmazonS3Utility call, so
// both reach the one endpoint.
var creds = new BasicAWSCredentials("test", "test");
var region = RegionEndpoint.USEast1;
using var s3 = new AmazonS3Client(creds, region);
const string bucket = "solralia-example";
// The bucket is created before the upload.
await s3.PutBucketAsync(bucket);
await AmazonS3Utility.UploadStreamToS3(creds, region, path, "user-products.xlsx", bucket, "reports");
Console.WriteLine($"S3 put reports/user-products.xlsx: exists {await AmazonS3Utility.DoesFileExist(creds, region, bucket, "user-products.xlsx", "reports")}");
// The direct get and delete use the key reports/user-products.xlsx, built from the folder and name
// the utility was given.
using (var got = await s3.GetObjectAsync(bucket, "reports/user-products.xlsx"))
    Console.WriteLine($"S3 get: {got.ContentLength} bytes");
await s3.DeleteObjectAsync(bucket, "reports/user-products.xlsx");
// Repeats the existence check after the delete, so it shows whether the key is gone.
Console.WriteLine($"S3 delete: exists {await AmazonS3Utility.DoesFileExist(creds, region, bucket, "user-products.xlsx", "reports")}");
