// Shows the browser's prompt and returns what the user typed.
export function showPrompt(message) {
  return prompt(message);
}
