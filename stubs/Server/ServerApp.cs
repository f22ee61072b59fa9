// Stand-in for the company backend: builds the minimal API on 127.0.0.1 from the seed file.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace lk.Server
{
    public static class ServerApp
    {
        /// <summary>Builds the server; dataFile is the seed (default: data.json beside the program).</summary>
        public static WebApplication Create(string[] args, string dataFile = null)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            var store = new Store(dataFile ?? Path.Combine(AppContext.BaseDirectory, "data.json"));
            builder.Services.AddSingleton(store);
            var app = builder.Build();
            app.UseRouting();
            // Every /api call but those marked AllowAnonymous needs "Authorization: Bearer <token>".
            app.Use(async (ctx, next) =>
            {
                var endpoint = ctx.GetEndpoint();
                var anonymous = endpoint?.Metadata.GetMetadata<Microsoft.AspNetCore.Authorization.IAllowAnonymous>() != null;
                if (ctx.Request.Path.StartsWithSegments("/api") && !anonymous && store.UserOf(ctx) == null)
                {
                    ctx.Response.StatusCode = 401;
                    await ctx.Response.WriteAsync("{\"Message\":\"Authorization has been denied for this request.\"}");
                    return;
                }
                await next();
            });
            // Each area's endpoints live in a static class named *Api with Map(WebApplication, Store).
            foreach (var api in typeof(ServerApp).Assembly.GetTypes().Where(t => t.IsAbstract && t.IsSealed && t.Name.EndsWith("Api")))
                api.GetMethod("Map")?.Invoke(null, new object[] { app, store });
            return app;
        }
    }
}
