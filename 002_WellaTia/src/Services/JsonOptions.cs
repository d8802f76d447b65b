/*
 * One instance is shared, so every local file and every site response is handled with the same Web
 * defaults, and the serializer can reuse its cached metadata.
 */
using System.Text.Json;

namespace WellaTia.Services;

/// <summary>本地 json 文件和官网接口共用的序列化选项（camelCase、大小写不敏感）。</summary>
internal static class JsonOptions
{
    public static readonly JsonSerializerOptions Default = new(JsonSerializerDefaults.Web);
}
