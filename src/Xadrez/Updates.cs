/*
 * Finds and downloads a newer installer. CheckAsync reads a JSON manifest from the first of two
 * fixed sources that answers without error and returns it only when it is valid and newer than the
 * running assembly. DownloadAsync streams the installer from the manifest's main URL, falling back
 * to the alternate one. VerifyAsync checks the exact size and the SHA-256 before the file takes
 * its final name. Validate runs again at each stage, so a manifest obtained any other way is still
 * checked before use.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
namespace Xadrez;
public sealed record UpdateManifest(string Version,string Url,string AlternateUrl,long Size,string Sha256,string Notes)
{
 public System.Version ParsedVersion{get{var v=System.Version.Parse(Version);return new System.Version(v.Major,v.Minor,Math.Max(0,v.Build),Math.Max(0,v.Revision));}}
 /// <summary>
 /// Rejects a major version below 1, a size outside 1 byte to 1 GiB, a hash that is not exactly 64
 /// hex digits, and either URL that fails ValidateUrl. The size bound also keeps the progress
 /// division in DownloadAsync from dividing by zero.
 /// </summary>
 public void Validate(){if(!System.Version.TryParse(Version,out var v)||v.Major<1)throw new InvalidDataException("Versão de atualização inválida.");if(Size<=0||Size>1024L*1024*1024)throw new InvalidDataException("Tamanho de atualização inválido.");if(Sha256==null||Sha256.Length!=64||!Sha256.All(Uri.IsHexDigit))throw new InvalidDataException("SHA-256 ausente ou inválido.");ValidateUrl(Url);ValidateUrl(AlternateUrl);}
 /// <summary>
 /// A URL passes only with https on the default port, no user info, query or fragment, and a host
 /// and path equal to one of two fixed pairs.
 /// </summary>
 public static void ValidateUrl(string url){if(!Uri.TryCreate(url,UriKind.Absolute,out var u)||u.Scheme!="https"||!u.IsDefaultPort||u.UserInfo.Length!=0||u.Query.Length!=0||u.Fragment.Length!=0||(!((u.Host=="download.example"&&u.AbsolutePath=="/XadrezAcessivel-Setup.exe")||(u.Host=="mirror.example"&&u.AbsolutePath=="/~xadrez/XadrezAcessivel-Setup.exe"))))throw new InvalidDataException("Endereço de atualização não autorizado.");}
}
public sealed class UpdateClient
{
 public static readonly string[] Sources={"https://download.example/XadrezAcessivel-Novidades.json","https://mirror.example/~xadrez/XadrezAcessivel-Novidades.json"};
 private readonly HttpClient http;
 public UpdateClient(HttpClient http){this.http=http;}
 /// <summary>
 /// Tries the sources in order, each with its own ten-second limit linked to ct. The first source
 /// read without error decides: a valid newer manifest is returned, and anything else gives null
 /// without trying the next source. Cancellation is rethrown. Other errors move on to the next
 /// source, and if both fail, the first error becomes the inner exception.
 /// </summary>
 public async Task<UpdateManifest?> CheckAsync(CancellationToken ct)
 {
  Exception? first=null;
  foreach(string source in Sources)
  {
   try
   {
    using CancellationTokenSource timeout=CancellationTokenSource.CreateLinkedTokenSource(ct);timeout.CancelAfter(10000);
    UpdateManifest? manifest=await http.GetFromJsonAsync<UpdateManifest>(source,timeout.Token);
    manifest?.Validate();
    if(manifest!=null&&manifest.ParsedVersion>Assembly.GetExecutingAssembly().GetName().Version)return manifest;
    return null;
   }catch(OperationCanceledException){throw;}catch(Exception ex){first??=ex;}
  }
  throw new HttpRequestException("Não foi possível consultar as novidades nas duas fontes seguras.",first);
 }
 /// <summary>
 /// Each attempt writes to a temp file with a unique name, which every catch deletes. A
 /// non-cancellation error on the main URL falls through to the alternate one. On the alternate, an
 /// access error leads to the IOException below, and other errors are rethrown.
 /// </summary>
 public async Task<string> DownloadAsync(UpdateManifest manifest,string directory,IProgress<int>? progress,CancellationToken ct)
 {
  manifest.Validate();Directory.CreateDirectory(directory);
  foreach(string source in new[]{manifest.Url,manifest.AlternateUrl})
  {
   string temp=Path.Combine(directory,$"XadrezAcessivel-Setup-{Guid.NewGuid():N}.tmp");
   try
   {
   using HttpResponseMessage response=await http.GetAsync(source,HttpCompletionOption.ResponseHeadersRead,ct);
   response.EnsureSuccessStatusCode();
   // A missing Content-Length also counts as a mismatch, so the server must announce the exact
   // size.
   if(response.Content.Headers.ContentLength!=manifest.Size)throw new InvalidDataException("O tamanho do instalador não corresponde.");
   using Stream input=await response.Content.ReadAsStreamAsync(ct);
   using FileStream output=File.Create(temp);
   byte[] buffer=new byte[1024*128];long copied=0;int read;
   while((read=await input.ReadAsync(buffer,ct))>0)
   {
    await output.WriteAsync(buffer.AsMemory(0,read),ct);copied+=read;if(copied>manifest.Size)throw new InvalidDataException("O instalador é maior que o anunciado.");
    // Progress is reported in thousandths: 512 KiB copied out of 1024 KiB reports 500.
    progress?.Report((int)(copied*1000/manifest.Size));
   }
   await output.FlushAsync(ct);
   // Closes the file before hashing and moving, so it can be reopened and renamed.
   await output.DisposeAsync();
   await VerifyAsync(temp,manifest,ct);
   string final=Path.Combine(directory,"XadrezAcessivel-Atualizacao.exe");
   // An earlier installer at the final path is overwritten only after verification passes.
   File.Move(temp,final,true);
   return final;
   }
   catch(OperationCanceledException){try{File.Delete(temp);}catch(IOException){}throw;}
   catch(Exception) when (source!=manifest.AlternateUrl) {try{File.Delete(temp);}catch(IOException){}}
   catch(UnauthorizedAccessException){try{File.Delete(temp);}catch(IOException){}}
   catch{try{File.Delete(temp);}catch(IOException){}throw;}
  }
  throw new IOException("A atualização não pôde ser baixada e verificada.");
 }
 public static async Task VerifyAsync(string path,UpdateManifest manifest,CancellationToken ct)
 {
  manifest.Validate();
  if(new FileInfo(path).Length!=manifest.Size)throw new InvalidDataException("Download incompleto ou tamanho incorreto.");
  using FileStream stream=File.OpenRead(path);
  // Convert.ToHexString returns uppercase digits, so the comparison below ignores case.
  string hash=Convert.ToHexString(await SHA256.HashDataAsync(stream,ct));
  if(!hash.Equals(manifest.Sha256,StringComparison.OrdinalIgnoreCase))throw new InvalidDataException("A integridade SHA-256 da atualização não confere. O arquivo não será executado.");
 }
}
