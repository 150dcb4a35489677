/*
 * Names four fields: location, description, attached images and feedback request.
 */
namespace TyckTill.Models;

public enum FieldType
{
  Location,
  Description,
	AttachedImages,
  FeedbackRequest
}
