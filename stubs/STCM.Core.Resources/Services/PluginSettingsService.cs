// Stand-in for the host program's core library STCM.Core.Resources: a plug-in's settings in one JSON file
// named after the plug-in, beside the plug-in's assembly.
using System;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using STCM.Core.Resources.Models;

namespace STCM.Core.Resources.Services
{
    /// <summary>
    /// Reads and writes a plug-in's settings.
    /// </summary>
    public sealed class PluginSettingsService(Assembly pluginAssembly, string pluginName)
    {
        private readonly string _filePath = Path.Combine(
            Path.GetDirectoryName(pluginAssembly.Location) ?? AppContext.BaseDirectory,
            pluginName + ".settings.json");

        /// <summary>
        /// Reads the saved settings: NotFound when nothing was saved yet, Error when they can't be read.
        /// </summary>
        public Result<JsonObject> GetSettings()
        {
            if (!File.Exists(_filePath))
            {
                return new Result<JsonObject>(ResultStatus.NotFound);
            }

            try
            {
                return JsonNode.Parse(File.ReadAllText(_filePath)) is JsonObject settings
                    ? new Result<JsonObject>(ResultStatus.Success, settings)
                    : new Result<JsonObject>(ResultStatus.Error, message: $"{_filePath} does not hold a JSON object.");
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
            {
                return new Result<JsonObject>(ResultStatus.Error, message: ex.Message);
            }
        }

        /// <summary>
        /// Writes the settings, replacing those saved before.
        /// </summary>
        public Result<JsonObject> Save(JsonObject settings)
        {
            try
            {
                File.WriteAllText(_filePath, settings.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
                return new Result<JsonObject>(ResultStatus.Success, settings);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                return new Result<JsonObject>(ResultStatus.Error, message: ex.Message);
            }
        }
    }
}
