/*
 * Builds the web host: registers BlendDbContext on SQLite using the Default connection string,
 * then the HTTP API services and the ABP module tree. It creates the schema if the database is
 * missing, initializes the modules, and maps controllers behind authentication and authorization.
 */
using Microsoft.EntityFrameworkCore;
using Volo.Abp.AspNetCore.Mvc;
using Zalvotia.Ics.Blend;
using Zalvotia.Ics.Blend.EntityFrameworkCore;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddDbContext<BlendDbContext>(options => options.UseSqlite(builder.Configuration.GetConnectionString("Default")));
builder.Services.AddAbpHttpApi();
var abpApplication = await builder.Services.AddApplicationAsync<BlendApplicationModule>();

var app = builder.Build();
using (var scope = app.Services.CreateScope())
{
    // EnsureCreated builds the schema only when the database does not yet exist; it does not
    // change an existing database to match later model changes.
    scope.ServiceProvider.GetRequiredService<BlendDbContext>().Database.EnsureCreated();
}
await abpApplication.InitializeAsync(app.Services);
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
app.Run();

public partial class Program;
