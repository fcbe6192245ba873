/*
 * Names the primary and alternate languages used for data.
 */
namespace Calrevel.Connect.Configuration
{
    public interface ILanguageSettings
    {
        Language PrimaryDataLanguage { get; }
        Language AlternateDataLanguage { get; }
    }
}
