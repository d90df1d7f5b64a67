namespace Welnevan.ContentModelingFramework {
}
